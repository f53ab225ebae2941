/*
 * Finds which list item versions should fire a triggered action. GetExecutions checks list
 * versioning and narrows the change log to items whose recorded changes match the requested
 * trigger types. It then loads their versions in ID batches and compares each with the next older
 * one, or with the stored version for the oldest. Firing versions are saved and mapped per item to
 * the change found. GetVersionChanges judges one pair and decides Created, Moderated and Modified.
 */
namespace zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.Executions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using zenririx.CSOM.DataProviders;
    using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
    using zenririx.SPApps.Common.CamlQuery.CAML;
    using zenririx.SPApps.Common.ServerUtilities.Exceptions;
    using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
    using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;
    using zenririx.SPNotifications.Common.Providers;
    using zenririx.SPNotifications.Common.TriggeringActions;
    using zenririx.SPNotifications.DataAccess;
    using zenririx.SPNotifications.DataAccess.Entities;
    using zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.CAML;

    public class ExecutionsManager
    {
        /// <summary>
        /// IDs at or above this count as major versions starting at "1.0"; lower IDs start from the
        /// minor first version "0.1".
        /// </summary>
        protected const int MajorFirstVersionId = 512;
        protected const string MajorFirstVersionName = "1.0";
        protected const int MinorFirstVersionId = 1;
        protected const string MinorFirstVersionName = "0.1";

        private readonly ILogger logger;
        private readonly UnitOfWork unitOfWork;

        public ExecutionsManager(ILogger logger, UnitOfWork unitOfWork)
        {
            this.logger = logger;
            this.unitOfWork = unitOfWork;
        }

        private ILogger Logger
        {
            get
            {
                return this.logger;
            }
        }

        private UnitOfWork UnitOfWork
        {
            get
            {
                return this.unitOfWork;
            }
        }

        /// <summary>
        /// Returns an empty map when no recorded item matches the trigger types. Throws a plain
        /// Exception when the list has no versioning.
        /// </summary>
        public VersionChangesMap GetExecutions(TriggeredActionsChangeLogConfiguration changeLogConfig, ItemVersionValueProviderConfiguration valueProviderConfiguration, IRetrievableConfiguration retriableConfiguration, TriggerType triggerTypes)
        {
            var changesVersionsMap = new VersionChangesMap();

            using (var clientContext = new ClientContextProvider(retriableConfiguration, true).GetContext())
            {
                if (!new ListDataProvider(valueProviderConfiguration.ListId, clientContext).IsVersioningEnabled())
                {
                    string versionErrorMessage = "List doesn't support versioning.";
                    throw new Exception(versionErrorMessage);
                }

                // Selects the item IDs the batches below filter on; items whose flags match none
                // of the requested types are left out.
                changeLogConfig.SetFilterByTriggerType(triggerTypes);

                //no need to launch RPs calculation if there are no changed items
                if (changeLogConfig.HasItemsForRetreiving())
                {
                    changeLogConfig.SetViewFields(ListItemVersionReader.VersionFields);

                    var batchParameters = new ItemVersionBatchParameters(valueProviderConfiguration.ListId, null, null, valueProviderConfiguration);
                    var entityRetriever = new ListItemVersionLoader(clientContext, batchParameters, this.Logger);

                    // Calculating list items
                    entityRetriever.ProcessItems += (ItemCollection, valuesToProcess) => valuesToProcess
                        .OrderByDescending(x => x.VersionId)
                        .GroupBy(x => x.ItemId)
                        .ToList()
                        .ForEach(perItemChangesGroup =>
                        {
                            // The version the item was last processed at (the init's baseline, a run's firing version, an
                            // item the flows added) is the previous one: SharePoint gives only the current version.
                            var processedValue = UnitOfWork.ListItemVersionValuesRepository
                                .GetByChangeLogAndItemIds(valueProviderConfiguration.ChangeLog.Id, new List<int> { perItemChangesGroup.Key }).FirstOrDefault();
                            // Versions are sorted newest first and grouped by item, so index 0 is
                            // the newest. For item 4 with versions 1536 and 1024 loaded, 1536 is
                            // compared with 1024, and 1024 with the stored value.
                            for (int index = 0; index < perItemChangesGroup.Count(); index++)
                            {
                                var changeTriggerType = changeLogConfig.GetWebHookTriggerTypeByItemId(perItemChangesGroup.Key);

                                ListItemVersionValue previousValue = null;
                                ListItemVersionValue currentValue = perItemChangesGroup.ElementAt(index);

                                if (index < perItemChangesGroup.Count() - 1)
                                {
                                    previousValue = perItemChangesGroup.ElementAt(index + 1);
                                }
                                else
                                {
                                    // An item never stored has a null stored value, and
                                    // GetVersionChanges then treats it as new.
                                    previousValue = processedValue;
                                }

                                var itemVersionChanges = this.GetVersionChanges(currentValue, previousValue, triggerTypes, changeTriggerType);
                                if (itemVersionChanges.Trigger != TriggerType.None)
                                {
                                    // The saved firing version becomes the stored value the next
                                    // run reads as processedValue.
                                    UnitOfWork.ListItemVersionValuesRepository.AddOrUpdate(currentValue);
                                    itemVersionChanges.ItemVersionDBValueToUpdate = currentValue;

                                    // TryAdd keeps the first change found for an item, so an older
                                    // version in the same group does not overwrite it.
                                    changesVersionsMap.TryAdd(currentValue.ItemId, itemVersionChanges);
                                }
                            }
                        });

                    // The handler attached above runs for every batch loaded here; each pass first
                    // sets the loader's query XML to one view's CAML.
                    IEnumerator<View> batchEnumerator = changeLogConfig.GetBatchEnumerator();
                    while (batchEnumerator.MoveNext())
                    {
                        View item = batchEnumerator.Current;
                        entityRetriever.Parameters.Xml = item.GetCAML();
                        entityRetriever.GetAndProcessValues();
                    }
                }
            }

            return changesVersionsMap;
        }

        /// <summary>
        /// ModerationStatus starts as the previous version's status, so the Modified check finds a
        /// status change by comparing against it. A Created or Moderated hit first resets it to the
        /// current status, so no status change is reported with them.
        /// </summary>
        private ItemVersionChanges GetVersionChanges(ListItemVersionValue currentValue, ListItemVersionValue previousValue, TriggerType triggerTypes, TriggerType changeTriggerType)
        {
            var itemVersionChanges = new ItemVersionChanges
            {
                Trigger = TriggerType.None,
                ModerationStatusChanged = false,
                ModerationStatus = previousValue != null ? previousValue.ModerationStatus : ModerationStatus.Unknown,
                PreviousModerationStatus = previousValue != null ? previousValue.ModerationStatus : ModerationStatus.Unknown,
                PreviousProcessedVersion = previousValue?.VersionId,
            };

            var fromVersion = MajorFirstVersionId;
            var fromVersionLabel = MajorFirstVersionName;

            var moderationStatus = currentValue.ModerationStatus;

            // Version 3 is below 512, so the first version becomes 1 with label "0.1".
            if (currentValue.VersionId < MajorFirstVersionId)
            {
                fromVersion = MinorFirstVersionId;
                fromVersionLabel = MinorFirstVersionName;
            }

            //on create
            if ((triggerTypes & TriggerType.Created) == TriggerType.Created && previousValue == null && (changeTriggerType & TriggerType.Created) == TriggerType.Created)
            {
                // A create hit needs Created requested, no previous value and a Created flag from
                // the change log; it reports the first version as both ends.
                itemVersionChanges.FromVersion = fromVersion;
                itemVersionChanges.ToVersion = fromVersion;
                itemVersionChanges.ToVersionLabel = fromVersionLabel;
                itemVersionChanges.Trigger |= TriggerType.Created;
                itemVersionChanges.ModerationStatus = moderationStatus;
            }

            //moderated on create
            if ((triggerTypes & TriggerType.Moderated) == TriggerType.Moderated && previousValue == null && (changeTriggerType & TriggerType.Created) == TriggerType.Created)
            {
                // Same conditions with Moderated requested; both flags can be set together.
                itemVersionChanges.FromVersion = fromVersion;
                itemVersionChanges.ToVersion = fromVersion;
                itemVersionChanges.ToVersionLabel = fromVersionLabel;
                itemVersionChanges.Trigger |= TriggerType.Moderated;
                itemVersionChanges.ModerationStatus = moderationStatus;
            }
            
            //on modify
            if ((triggerTypes & TriggerType.Modified) == TriggerType.Modified)
            {
                // After a create hit FromVersion is already set: a new item at 512 with Created
                // and Modified requested gives 512 > 512 false and an unchanged status, so Created
                // alone.
                if (itemVersionChanges.FromVersion == null)
                {
                    itemVersionChanges.FromVersion = previousValue != null ? previousValue.VersionId : fromVersion;
                }

                // Previous 512 and current 1024 give FromVersion 512, ToVersion 1024 with the
                // current label, and Modified.
                var isVersionChanged = currentValue.VersionId > itemVersionChanges.FromVersion;
                var isModerationStatusChanged = moderationStatus != itemVersionChanges.ModerationStatus;

                if (isVersionChanged || isModerationStatusChanged)
                {
                    itemVersionChanges.ToVersion = currentValue.VersionId;
                    itemVersionChanges.ToVersionLabel = currentValue.VersionValue;
                    itemVersionChanges.ModerationStatus = moderationStatus;
                    itemVersionChanges.ModerationStatusChanged = isModerationStatusChanged;
                    itemVersionChanges.Trigger |= TriggerType.Modified;
                }
            }

            return itemVersionChanges;
        }
    }
}
