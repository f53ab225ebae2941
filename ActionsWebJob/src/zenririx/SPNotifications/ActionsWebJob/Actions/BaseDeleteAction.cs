/*
 * Cleans up the database records and remote subscriptions of a removed configuration, as shared
 * helpers for derived delete actions. The constructor hooks DeleteActionLocks into
 * TransactionCompleting, so the base transactional run removes the action's own locks when it
 * completes the action. The other helpers read BaseDeleteActionConfiguration, which must be set
 * first. Removal cascades: a column reference, then its column and list values, then the change
 * log, then the list's event receivers and web hook, each step going ahead only when the
 * repository check or count allows it. Definitions are flagged deleted and removed, and their
 * event receivers go once every definition sharing the state key is flagged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Factories;
using Entities = zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.ActionsWebJob.Actions
{
    using Entities = zenririx.SPNotifications.DataAccess.Entities; // inside the namespace: zenririx.SPNotifications.Entities (011) hides the alias above
    public abstract class BaseDeleteAction : BaseTransactionalAction
    {
        #region Action-context properties

        protected BaseDeleteActionConfiguration BaseDeleteActionConfiguration { get; set; }

        #endregion
        /// <summary>
        /// Always true here; derived classes can override AllowDeleteUserErrors to stop
        /// DeleteUserErrors.
        /// </summary>
        private readonly bool _allowDeleteUserErrors;

        protected BaseDeleteAction()
        {
            TransactionCompleting = DeleteActionLocks;
            _allowDeleteUserErrors = true;
        }
        
        /// <summary>
        /// Supplies the derived action's delete configuration.
        /// </summary>
        protected abstract BaseDeleteActionConfiguration GetDeleteConfiguration();

        /// <summary>
        /// A lock is deleted only when every action attached to it is this one and no web hook
        /// action definition uses its key as client state. For example, a lock shared by actions 5
        /// and 7 stays when action 5 completes.
        /// </summary>
        private void DeleteActionLocks(UnitOfWork unit, Entities.Action action)
        {
            IEnumerable<Entities.Lock> locks = unit.ActionsRepository.GetLocksByActionId(action.Id);

            foreach (Entities.Lock locking in locks)
            {
                // All returns true for a lock with no actions, so such a lock is deletable.
                bool allLocks = locking.Actions.All(a => a.Id == action.Id);

                var webHookActionDefinitions = unit.WebHookActionDefinitionRepository.GetByClientStateKey(locking.Key.ToString());
                bool isSourceWebHookActionDefinition = CollectionHelper.HasContent(webHookActionDefinitions);
                bool deleteLock = !isSourceWebHookActionDefinition && allLocks;
                if (!deleteLock) continue;

                unit.LockRepository.Delete(locking);
            }
        }

        protected virtual bool AllowDeleteUserErrors => _allowDeleteUserErrors;

        /// <summary>
        /// Removes the user errors stored for ConfigId and the given calculation type, unless
        /// AllowDeleteUserErrors is overridden to false.
        /// </summary>
        protected void DeleteUserErrors(CalculationType type)
        {
            if (AllowDeleteUserErrors)
            {
                int id = BaseDeleteActionConfiguration.ConfigId;
                BaseDeleteActionConfiguration.UnitOfWork.UserErrorRepository.DeleteByCalculationIdAndType(id, type);
            }
        }

        /// <summary>
        /// Asks every list-values repository from the factory to drop one change log field's
        /// values, then saves before the caller deletes the column.
        /// </summary>
        private void DeleteListValues(int changeLogId, string dbFieldName)
        {
            new ListValuesRepositoryFactory(BaseDeleteActionConfiguration.UnitOfWork).GetAllRepositiries()
                 .ForEach(x => x.DeleteValues(changeLogId, dbFieldName));
            BaseDeleteActionConfiguration.UnitOfWork.Save();
        }

        protected void DeleteChangeLogColumnsRefs(List<ChangeLogColumnReference> changeLogColumnsRefs)
        {
            foreach (ChangeLogColumnReference columnsRef in changeLogColumnsRefs)
            {
                // Null entries in the list are skipped.
                if (columnsRef == null) continue;

                // The column is taken before its reference is deleted, because it is still needed
                // afterwards.
                ChangeLogColumn column = columnsRef.ChangeLogColumn;
                BaseDeleteActionConfiguration.ChangeLogRepository.DeleteColumnReference(columnsRef);
                DeleteListValuesAndChangeLog(column);
            }
        }

        private void DeleteListValuesAndChangeLog(ChangeLogColumn column)
        {
            // Column, list values and change log are touched only when
            // CheckChangeLogColumnReferences returns true for this column.
            if (BaseDeleteActionConfiguration.ChangeLogRepository.CheckChangeLogColumnReferences(column.Id))
            {
                // The change log is loaded before the column goes, so DeleteChangeLog can check it
                // afterwards.
                ChangeLog changeLog = BaseDeleteActionConfiguration.ChangeLogRepository.GetByID(column.ChangeLogId);
                DeleteListValues(column.ChangeLogId, column.GetDbFieldName());
                BaseDeleteActionConfiguration.ChangeLogRepository.DeleteColumn(column.Id);
                DeleteChangeLog(changeLog);
            }
        }

        protected virtual void DeleteChangeLog(ChangeLog changeLog)
        {
            if (BaseDeleteActionConfiguration.ChangeLogRepository.CheckChangeLogColumns(changeLog.Id))
            {
                // These values are copied before Delete because the subscription cleanup needs
                // them once the change log is removed.
                string webHookId = changeLog.WebHookId;
                Guid listId = changeLog.ListId;
                int changeLogId = changeLog.Id;
                string eventRecieversIdentifier = changeLog.EventRecieversIdentifier;
                
                BaseDeleteActionConfiguration.UnitOfWork.ChangeLogRepository.Delete(changeLog);
                // Passing the change log id excludes it from the count of change logs that still
                // use the web hook.
                DeleteWebHookSubscription(changeLogId, webHookId, listId, eventRecieversIdentifier);
            }
        }

        protected virtual void DeleteDefinitions()
        {
            // Selects definitions whose source is ConfigId and whose type is one of ActionTypes.
            var definitions = BaseDeleteActionConfiguration.UnitOfWork.WebHookActionDefinitionRepository
                                    .GetBySourceIdAndActionTypes(BaseDeleteActionConfiguration.ConfigId, 
                                        BaseDeleteActionConfiguration.ActionTypes);

            foreach (WebHookActionDefinition definition in definitions)
            {
                // The flag is set before the subscription check, which tests IsActionDeleted on
                // every definition sharing this state key.
                definition.IsActionDeleted = true;
                BaseDeleteActionConfiguration.UnitOfWork.WebHookActionDefinitionRepository.Delete(definition);
                DeleteEventRecieversSubscription(definition);
            }
        }

        /// <summary>
        /// When the provider's IsTrusted check fails, it logs the list id and client state and
        /// returns without deleting anything. Otherwise it deletes the list's receivers that match
        /// clientState and disposes the context.
        /// </summary>
        public static void DeleteEventReceivers(IRetrievableConfiguration configuration, Guid listId, string clientState)
        {
            var clientContextProvider = new DeleteEventReceiversClientContextProvider(configuration);
            if (!clientContextProvider.IsTrusted())
            {
                TelemetryLogger.TrackException("InvalidOperationException-DeleteEventReceivers",
                    new Dictionary<string, string>
                    {
                        {"calculationScope", "DeleteAction"},
                        {"operation", "DeleteEventReceivers"},
                        {"listId", listId.ToString() },
                        {"clientState", String.IsNullOrEmpty(clientState) ? "clientState is empty": clientState}
                    });
                    return;
            }

            using (var context = clientContextProvider.GetContext())
            {
                var eventReceiversManager = new EventReceiversManager(context);
                eventReceiversManager.DeleteReceivers(listId, clientState);
            }
        }

        protected void DeleteEventRecieversSubscription(WebHookActionDefinition definition)
        {
            // new Guid throws on a StateKey that is not a GUID string.
            var clientState = new Guid(definition.StateKey);
            // All is also true when no definition has this key.
            bool allDeleted = BaseDeleteActionConfiguration.UnitOfWork.WebHookActionDefinitionRepository.GetByClientStateKey(clientState.ToString())
                                                   .All(e => e.IsActionDeleted);

            if (allDeleted)
            {
                // Only a lock of the current action with this key leads to a deletion; with none,
                // nothing happens.
                Lock locking = BaseDeleteActionConfiguration.Action.Locks
                                                            .FirstOrDefault(e => e.Key == clientState);

                if (locking != null)
                {
                    // A reverse lookup: the list id whose mapped value equals the lock value. No
                    // match yields Guid.Empty.
                    var listId = BaseDeleteActionConfiguration.MappedListIdsAndListUrls
                                                              .Where(c => c.Value == locking.Value)
                                                              .Select(m => m.Key)
                                                              .FirstOrDefault();

                    if (listId == Guid.Empty)
                    {
                        TelemetryLogger.TrackException("EventReceiverManagerException-EmptyListId",
                            new Dictionary<string, string>
                            {
                                {"calculationScope", "DeleteAction"},
                                {"stateKey", clientState.ToString()},
                                {"actionId", locking.Value ?? "locking.Value is null"},
                            });
                        return;
                    }

                    DeleteEventReceivers(BaseDeleteActionConfiguration.Configuration, listId, clientState.ToString());
                }
            }
        }

        /// <summary>
        /// Only when no other change log uses webHookId are the receivers named by rerIdentif and
        /// the list web hook deleted.
        /// </summary>
        protected void DeleteWebHookSubscription(int changeLogId, string webHookId, Guid listId, string rerIdentif)
        {
            var clogRepo = BaseDeleteActionConfiguration.ChangeLogRepository;
            int clogCount = clogRepo.CheckChangeLogsByWebHookId(webHookId).Count(cl => cl.Id != changeLogId);
            bool allDeleted = clogCount == 0;

            if (allDeleted)
            {
                DeleteEventReceivers(BaseDeleteActionConfiguration.Configuration, listId, rerIdentif);

                var task = new WebHookManager(BaseDeleteActionConfiguration.Context).DeleteListWebHookAsync(listId.ToString(), webHookId);
                // Blocks until the asynchronous deletion finishes.
                task.Wait();
                bool result = task.Result;

                // A false result throws, so the caller's remaining cleanup does not run.
                if (!result)
                {
                    throw new Exception("Web hook wasn't deleted.");
                }
            }
        }
    }
}
