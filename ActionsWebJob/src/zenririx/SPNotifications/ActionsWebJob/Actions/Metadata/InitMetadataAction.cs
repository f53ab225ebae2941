/*
 * Prepares a metadata inheritance action by running the base PopulateData step twice, first over
 * the source list and then over the target list, each inside its own client context. The source
 * pass reads only the source column and hands items to a generic InitActionItemsProcessor. The
 * target pass reads the column that links target items to source items, chosen by the relationship
 * mode, and hands items to a MetadataInheritanceProcessor. The GetChangelogReferences and
 * AddColumnReferencesToEntity overrides read and fill the source and target change log column
 * references on the shared CalculationEntity, saving through UnitOfWork.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Microsoft.SharePoint.Client;

using zenririx.Common.ServiceData.Calculations;

using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Calculating;

using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.DataAccess.Factories;
using zenririx.SPNotifications.DataAccess.Repositories.ListValues;

using zenririx.SPApps.Common.ServerUtilities.Extensions;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Metadata
{
    public class InitMetadataAction : ListValuesBaseInitAction<MetadataInheritance>
    {
        public override void ProcessData(MetadataInheritance metadataConfig, UnitOfWork unitOfWork, DataAccess.Entities.Action action, bool wasFailed)
        {
            // A new log is built on every run, so events carry this config, action and action
            // name.
            Logger = new MetadataActionLog(metadataConfig, action, GetActionName());
            Logger.LogEvent("Start InitMetadataAction");

            // The source pass runs before the target pass.
            SpecifyModificationFieldForSource(metadataConfig);
            SpecifyModificationFieldForTarget(metadataConfig);

            Logger.LogEvent("End InitMetadataAction");
        }

        /// <summary>
        /// The calculation entity is the MetadataInheritance row tied to the action's id.
        /// </summary>
        protected override MetadataInheritance LoadCalculationEntity(UnitOfWork unitOfWork, DataAccess.Entities.Action action)
        {
            return unitOfWork.MetadataActionsRepository.GetMetadataByActionId(action.Id);
        }

        /// <summary>
        /// Source pass: one list with one column, tagged MetadataRecalculateSource so
        /// AddColumnReferencesToEntity can pick the source slot.
        /// </summary>
        private void SpecifyModificationFieldForSource(MetadataInheritance s)
        {
            using (var ctx = GetClientContext(s))
            {
                var listsInfo = new List<ListDataInfo>
                {
                    new ListDataInfo
                    {
                        TenantId = s.TenantId,
                        ListId = s.SourceListId,
                        ListUrl = s.SourceListUrl,
                        WebUrl = s.WebUrl,

                        Columns = new List<ListDataColumnInfo>
                        {
                            new ListDataColumnInfo
                            {
                                FieldName = s.SourceColumnName,
                                FieldType = s.SourceColumnType,
                            }
                        }
                    }
                };

                var configuration = new InitActionPopulateDataConfiguration
                {
                    Context = ctx,
                    ActionType = ActionType.MetadataRecalculateSource,
                    ListsDataInfo = listsInfo,
                    ItemsUpdater = new InitActionItemsProcessor(UnitOfWork, ctx, Logger)
                };

                PopulateData(configuration);
            }
        }

        /// <summary>
        /// Returns up to two references, source first and target second, skipping any that are
        /// null, so the list is empty when neither has been set yet.
        /// </summary>
        protected override List<ChangeLogColumnReference> GetChangelogReferences(InitActionPopulateDataConfiguration configuration)
        {
            var entity = CalculationEntity;

            var result = new List<ChangeLogColumnReference>();

            if (entity.SourceChangeLogColumnRef != null)
            {
                result.Add(entity.SourceChangeLogColumnRef);
            }

            if (entity.TargetChangeLogColumnRef != null)
            {
                result.Add(entity.TargetChangeLogColumnRef);
            }

            return result;
        }

        /// <summary>
        /// Stores at most one reference, and with an empty list nothing is stored or saved.
        /// </summary>
        protected override void AddColumnReferencesToEntity(InitActionPopulateDataConfiguration configuration, List<ChangeLogColumnReference> columnReferences)
        {
            var entity = CalculationEntity;

            if (columnReferences.Count == 0)
            {
                return;
            }

            // Only the first reference is used; any later entries are ignored.
            var firstReference = columnReferences.First();
            var firstRefListId = firstReference.ChangeLogColumn.ChangeLog.ListId;

            // When the source and target lists are the same list, the action type decides which
            // slot is filled.
            if (firstRefListId == entity.SourceListId && configuration.ActionType != ActionType.MetadataRecalculateTarget)
            {
                entity.SourceChangeLogColumnRef = firstReference;
                UnitOfWork.Save();
            }
            else if (firstRefListId == entity.TargetListId)
            {
                entity.TargetChangeLogColumnRef = firstReference;
                UnitOfWork.Save();
            }
        }

        /// <summary>
        /// Target pass: reads the target list through the column that ties each target item to its
        /// source item.
        /// </summary>
        private void SpecifyModificationFieldForTarget(MetadataInheritance s)
        {
            // The info model may be null, in which case processed counts are not reported.
            var infoModel = InfoModel.FromJson(s.Info);
            using (var ctx = GetClientContext(s))
            {
                ListDataColumnInfo targetCalculationColumn = null;
                // The target column is fetched beside the linking column, though it is not a
                // calculation column itself.
                var additionalRetriveColumns = new List<string>
                {
                    s.TargetColumnName
                };

                // One uses a single lookup column and Many a multi lookup. Cascade uses the
                // numeric parent-id column related to the source list. Any other mode throws
                // NotSupportedException before the list is read.
                switch (s.Relationship)
                {
                    case RelationshipMode.One:
                    {
                        targetCalculationColumn = new ListDataColumnInfo
                        {
                            FieldName = s.TargetLookupColumnName, 
                            FieldType = FieldType.Lookup.ToString()
                        };
                        break;
                    }
                    case RelationshipMode.Many:
                    {
                        targetCalculationColumn = new ListDataColumnInfo
                        {
                            FieldName = s.TargetLookupColumnName, 
                            FieldType = FieldType.LookupMulti.ToString()
                        };
                        break;
                    }
                    case RelationshipMode.Cascade:
                    {
                        targetCalculationColumn = new ListDataColumnInfo
                        {
                            FieldName = DataUtils.CalculationTargetParentIdColumnName,
                            FieldType = FieldType.Number.ToString(),
                            RelatedListId = s.SourceListId,
                            RelatedListUrl = s.SourceListUrl
                        };
                        break;
                    }
                    default:
                    {
                        throw new NotSupportedException();
                    }
                }

                var listsInfo = new List<ListDataInfo>
                {
                    new ListDataInfo
                    {
                        TenantId = s.TenantId,
                        ListId = s.TargetListId,
                        ListUrl = s.TargetListUrl,
                        WebUrl = s.WebUrl,

                        AdditionalRetriveColumns = additionalRetriveColumns,
                        Columns = new List<ListDataColumnInfo>
                        {
                            targetCalculationColumn
                        }
                    }
                };

                var itemUpdater = new MetadataInheritanceProcessor(UnitOfWork, ctx, s, Logger);
                if (infoModel != null)
                {
                    // Each processed-count notification is forwarded so the info model records the
                    // target record count.
                    itemUpdater.NotifyCountOfProcessedItems += infoModel.SetTargetRecordsCount;
                }

                // Unlike the source pass, this configuration sets ForceLoad and uses the metadata
                // processor as its item updater.
                var configuration = new InitActionPopulateDataConfiguration
                {
                    Context = ctx,
                    ActionType = ActionType.MetadataRecalculateTarget,
                    ListsDataInfo = listsInfo,
                    ForceLoad = true,
                    ItemsUpdater = itemUpdater
                };

                PopulateData(configuration);
            }
        }
    }
}
