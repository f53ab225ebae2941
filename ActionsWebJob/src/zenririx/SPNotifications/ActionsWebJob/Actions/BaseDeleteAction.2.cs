/*
 * Removes what a configuration leaves behind: change-log column references, columns and their
 * stored list values, change logs, webhook action definitions, SharePoint event receivers and list
 * webhooks. The helpers cascade: dropping a column reference may delete its column, which may
 * delete its change log, which may delete the list webhook and receivers. Each step goes ahead
 * only when its repository check passes. All helpers read BaseDeleteActionConfiguration, which
 * must be set before they run. On completion, the TransactionCompleting hook set in the
 * constructor deletes this action's locks that no definition or other action still uses.
 */
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Factories;
using zenririx.SPNotifications.DataAccess.Repositories.ListValues;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPNotifications.ActionsWebJob.Actions
{
    public abstract class BaseDeleteAction : BaseTransactionalAction
    {
        protected BaseDeleteAction()
        {
            // A lock is deleted only when no webhook definition has its key as client state key
            // and every action attached to the lock is this one; All is also true for a lock with
            // no actions.
            TransactionCompleting = (s, action) =>
            {
                foreach (var l in s.ActionsRepository.GetLocksByActionId(action.Id))
                {
                    var hook = s.WebHookActionDefinitionRepository.GetByClientStateKey(l.Key.ToString());
                    var anyActions = l.Actions.All(con => action.Id == con.Id);

                    if (!CollectionHelper.HasItems(hook) && anyActions)
                    {
                        s.LockRepository.Delete(l);
                    }
                }
            };
            // Sets the value behind the get-only property; a subclass that overrides the getter
            // decides for itself.
            AllowDeleteUserErrors = true;
        }

        protected abstract BaseDeleteActionConfiguration GetDeleteConfiguration();

        protected BaseDeleteActionConfiguration BaseDeleteActionConfiguration { get; set; }

        protected virtual bool AllowDeleteUserErrors { get; }

        /// <summary>
        /// Skipped entirely when AllowDeleteUserErrors is false; otherwise removes stored user
        /// errors for ConfigId and the given calculation type.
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
        /// Clears the field's values for the source id in every list-values repository from the
        /// factory and saves at once, apart from later deletes.
        /// </summary>
        private void DeleteListValues(int sourceId, string fieldName)
        {
            new ListValuesRepositoryFactory(BaseDeleteActionConfiguration.UnitOfWork).GetAllRepositiries()
               .ForEach(repo => repo.Delete(sourceId, fieldName));

            BaseDeleteActionConfiguration.UnitOfWork.Save();
        }

        protected void DeleteChangeLogColumnsRefs(List<ChangeLogColumnReference> changeLogColumnsRefs)
        {
            foreach (var changeLogColumnsRef in changeLogColumnsRefs)
            {
                // Null entries are skipped.
                if (changeLogColumnsRef != null)
                {
                    // The column is read from the reference before the reference is deleted.
                    var relatedColumn = changeLogColumnsRef.ChangeLogColumn;
                    BaseDeleteActionConfiguration.ChangeLogRepository.DeleteColumnReference(changeLogColumnsRef);
                    DeleteChangeLogColumn(relatedColumn);
                }
            }
        }

        private void DeleteChangeLogColumn(ChangeLogColumn changeLogColumn)
        {
            // The column stays unless CheckChangeLogColumnReferences returns true.
            if (BaseDeleteActionConfiguration.ChangeLogRepository.CheckChangeLogColumnReferences(changeLogColumn.Id))
            {
                // The change log is fetched before the column goes, then considered for deletion
                // once the column and its values are removed.
                var changeLog = BaseDeleteActionConfiguration.ChangeLogRepository.GetByID(changeLogColumn.ChangeLogId);
                DeleteListValues(changeLogColumn.ChangeLogId, changeLogColumn.GetDbFieldName());
                BaseDeleteActionConfiguration.ChangeLogRepository.DeleteColumn(changeLogColumn.Id);
                DeleteChangeLog(changeLog);
            }
        }

        protected virtual void DeleteChangeLog(ChangeLog changeLog)
        {
            // The change log is deleted only when CheckChangeLogColumns returns true.
            if (BaseDeleteActionConfiguration.ChangeLogRepository.CheckChangeLogColumns(changeLog.Id))
            {
                // Copied into locals before Delete, and DeleteWebHookSubscription works from these
                // copies.
                var webHookId = changeLog.WebHookId;
                var listId = changeLog.ListId;
                var changeLogId = changeLog.Id;
                var clientStateKey = changeLog.EventRecieversIdentifier;

                BaseDeleteActionConfiguration.UnitOfWork.ChangeLogRepository.Delete(changeLog);
                DeleteWebHookSubscription(changeLogId, webHookId, listId, clientStateKey);
            }
        }

        protected virtual void DeleteDefinitions()
        {
            // Finds definitions by ConfigId and ActionTypes; each is deleted before its event
            // receivers are considered.
            var foundWebHookDefinitions = BaseDeleteActionConfiguration.UnitOfWork.WebHookActionDefinitionRepository
                .GetBySourceIdAndActionTypes(BaseDeleteActionConfiguration.ConfigId, BaseDeleteActionConfiguration.ActionTypes);
            
            foreach(var webHookDefinition in foundWebHookDefinitions)
            {
                BaseDeleteActionConfiguration.UnitOfWork.WebHookActionDefinitionRepository.Delete(webHookDefinition);
                DeleteEventRecieversSubscription(webHookDefinition);
            }
        }

        /// <summary>
        /// When the provider is not trusted it logs and returns without deleting; a null or empty
        /// clientState is logged as "none". The context is disposed after DeleteReceivers.
        /// </summary>
        public static void DeleteEventReceivers(IRetrievableConfiguration configuration, Guid listId, string clientState)
        {
            var provider = new DeleteEventReceiversClientContextProvider(configuration);

            if (!provider.IsTrusted())
            {
                TelemetryLogger.TrackException("Event Receivers Delete Error", new Dictionary<string, string>
                {
                    {"Error Message", "Event Receivers not deleted because is not trusted app." },
                    {"List ID", listId.ToString()},
                    {"Client state", string.IsNullOrEmpty(clientState) ? "none" : clientState }
                });
                return;
            }

            using (var context = provider.GetContext())
            {
                new EventReceiversManager(context).DeleteReceivers(listId, clientState);
            }
        }

        protected void DeleteEventRecieversSubscription(WebHookActionDefinition definition)
        {
            // Throws when StateKey is not a GUID string; going through Guid gives the lowercase
            // hyphenated form used in every comparison below.
            Guid key = new Guid(definition.StateKey);

            // Goes on only when no returned definition's StateKey equals that exact string, which
            // includes the case where none is returned.
            if (BaseDeleteActionConfiguration.UnitOfWork.WebHookActionDefinitionRepository.GetByClientStateKey(key.ToString())
                .All(wa => wa.StateKey != key.ToString()))
            {
                var lockEntity = BaseDeleteActionConfiguration.Action.Locks.FirstOrDefault(l => l.Key.ToString() == key.ToString());

                if (lockEntity != null)
                {
                    // Maps the lock value, matched against list URLs, back to a list id; with no
                    // match FirstOrDefault yields Guid.Empty, which is logged and skips deletion.
                    Guid listId = BaseDeleteActionConfiguration.MappedListIdsAndListUrls
                        .Where(pair => pair.Value == lockEntity.Value).Select(pair => pair.Key).FirstOrDefault();
 
                    if(listId == Guid.Empty)
                    {
                        TelemetryLogger.TrackException("BaseDeleteAction. Not found list id while deleting event receivers because found empty list id.", new Dictionary<string, string>
                        {
                            {"Error Message", "BaseDeleteAction. Not found list id while deleting event receivers because found empty list id." },
                            {"Client state", key.ToString() },
                            {"Lock value", lockEntity.Value ?? "Lock value: null"}
                        });
                        return;
                    }

                    DeleteEventReceivers(BaseDeleteActionConfiguration.Configuration, listId, key.ToString());
                }
            }
        }

        protected void DeleteWebHookSubscription(int changeLogId, string webHookId, Guid listId, string rerIdentif)
        {
            // Receivers and the list webhook are removed only when no other change log shares
            // webHookId; the change log being deleted is excluded from the count.
            if (BaseDeleteActionConfiguration.ChangeLogRepository.CheckChangeLogsByWebHookId(webHookId).Count(ch => ch.Id != changeLogId) == 0)
            {
                DeleteEventReceivers(BaseDeleteActionConfiguration.Configuration, listId, rerIdentif);

                var task = new WebHookManager(BaseDeleteActionConfiguration.Context).DeleteListWebHookAsync(listId.ToString(), webHookId);
                // Waiting wraps a task fault in an AggregateException, which BaseAction.Execute
                // logs as a canceled action and rethrows; a false result instead throws a plain
                // Exception, which marks the action failed.
                task.Wait();

                if (!task.Result)
                {
                    throw new Exception("Failed Delete WebHook");
                }
            }
        }
    }
}
