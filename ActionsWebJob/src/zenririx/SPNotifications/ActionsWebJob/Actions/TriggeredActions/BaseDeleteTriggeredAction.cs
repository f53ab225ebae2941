/*
 * Tears down a triggered action in stages. It finds the triggered action for the running action.
 * In one transaction it deletes its webhook action definitions, then the event receivers and list
 * webhook when no other definitions share the lock key, then the change log, and saves. A second
 * transaction removes the triggered action's other actions, and HTTP triggers get a third for
 * their HTTP trigger actions. The subclass configuration and the user errors are then removed with
 * separate saves. The helpers read fields set in DoInternalWork, so they are valid only after it
 * starts.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.Queue.Factories;
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.SPApps.Common.ServerUtilities.Logger;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.Common.TriggeringActions.Logger.TriggeredActions;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using System;
using System.Linq;
using System.Transactions;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions
{
    public abstract class BaseDeleteTriggeredAction : BaseTransactionalAction
    {
        #region Private members

        private DataAccess.Entities.Action Action { get; set; }
        private bool WasFailed { get; set; }
        private UnitOfWork _unitOfWork;
        private TriggeredAction _triggeredAction;
        /// <summary>
        /// Definitions of these types whose SourceId is this triggered action count as its own,
        /// both for deletion and for the webhook check.
        /// </summary>
        private ActionType[] _actionsForWebHookDefinitions =
        {
            ActionType.TriggeredAction,
            ActionType.MetadataTrigger,
            ActionType.HttpGetTrigger,
            ActionType.HttpPostTrigger,
            ActionType.ValidateFormsTrigger,
            ActionType.CreateMessageReportTrigger,
            ActionType.UpdateMessageReportTrigger
        };


        #endregion

        /// <summary>
        /// Subclasses remove or flag the configuration here; it runs after the transactional stages
        /// and before the following save.
        /// </summary>
        protected abstract void DeleteConfiguration(UnitOfWork unitOfWork, TriggeredAction triggeredAction);
        /// <summary>
        /// Subclasses can return false to keep user errors; DeleteUserErrors then does nothing.
        /// </summary>
        protected virtual bool AllowDeleteUserErrors { get; } = true;

        public override void DoInternalWork(UnitOfWork unitOfWork, DataAccess.Entities.Action action, bool wasFailed)
        {
            _unitOfWork = unitOfWork;
            Action = action;
            WasFailed = wasFailed;
            _triggeredAction = unitOfWork.TriggeredActionActionsRepository.GetTriggeredActionByActionId(action.Id);

            // With no triggered action for this action id, the method returns before logging or
            // deleting anything.
            if (_triggeredAction == null)
                return;

            Logger = new TriggeredActionsLogger(_triggeredAction);

            Logger.LogEvent("DeletingTriggeredAction");

            // Complete is reached only if every step succeeds. An exception, such as a failed
            // webhook deletion, disposes the scope uncompleted and the transaction is rolled back.
            using (var ts = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = IsolationLevel.ReadUncommitted }))
            {
                //Delete Triggered Actions Definitions
                DeleteDefinitions();

                // Delete WebHook
                DeleteWebHook();

                // Delete ChangeLog
                DeleteChangeLog();

                unitOfWork.Save();

                ts.Complete();
            }

            // The current action row is kept.
            using (var ts = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = IsolationLevel.ReadUncommitted }))
            {
                // Delete all TriggeredActions actions
                unitOfWork.ActionsRepository.DeleteTAActionsExceptCurrent(_triggeredAction.Id, action.Id);

                ts.Complete();
            }

            if (_triggeredAction.Trigger == TriggerType.HttpTrigger)
            {
                using (var ts = new TransactionScope(TransactionScopeOption.Required,
                    new TransactionOptions { IsolationLevel = IsolationLevel.ReadUncommitted }))
                {
                    DeleteHttpTriggerActions();

                    ts.Complete();
                }
            }

            //Delete actions configurations
            DeleteConfiguration(unitOfWork, _triggeredAction);

            // Delete the conditions and target attached to this TriggeringAction
            unitOfWork.Save();

            // Delete User Errors
            DeleteUserErrors(CalculationType.TriggeredAction);

            unitOfWork.Save();

            Logger.LogEvent("TriggeredActionWasDeleted");
        }

        protected virtual void DeleteDefinitions()
        {
            foreach (var definition in _unitOfWork.WebHookActionDefinitionRepository
                .GetBySourceIdAndActionTypes(_triggeredAction.Id, _actionsForWebHookDefinitions))
            {
                _unitOfWork.WebHookActionDefinitionRepository.Delete(definition);
            }
        }

        private void DeleteWebHook()
        {
            var cc = GetClientContext(_triggeredAction);
            // First throws InvalidOperationException if the action has no locks; the first lock's
            // key identifies the webhook client state.
            var locks = Action.Locks.First();

            // All returns true for an empty sequence, so receivers and the webhook are removed
            // when no definition matches the key, or when every match belongs to this triggered
            // action.
            if (_unitOfWork.WebHookActionDefinitionRepository.GetByClientStateKey(locks.Key.ToString())
                .All(FilterWebHookActionDefinition))
            {
                BaseDeleteAction.DeleteEventReceivers(_triggeredAction, _triggeredAction.TargetListId, locks.Key.ToString());
                var webHookId = _triggeredAction.ChangeLog?.WebHookId;
                if (webHookId != null)
                {
                    // Blocks until the deletion finishes; a false result throws, abandoning the
                    // enclosing transaction.
                    var webHookTask = new WebHookManager(cc).DeleteListWebHookAsync(_triggeredAction.TargetListId.ToString(), webHookId);
                    webHookTask.Wait();

                    if (!webHookTask.Result)
                        throw new Exception("Deleting the webhook failed");
                }
            }
        }

        private bool FilterWebHookActionDefinition(WebHookActionDefinition wad)
        {
            return wad.SourceId == _triggeredAction.Id && _actionsForWebHookDefinitions.Contains(wad.ActionType);
        }

        /// <summary>
        /// The change log is deleted only when no other triggered action references it, but this
        /// triggered action's link is cleared either way.
        /// </summary>
        protected void DeleteChangeLog()
        {
            var changeLog = _triggeredAction.ChangeLog;
            if (changeLog != null)
            {
                if (!_unitOfWork.TriggeredActionsRepository.HasAnyTAReferenceCurrentChangeLog(_triggeredAction))
                {
                    _unitOfWork.ChangeLogRepository.Delete(changeLog);
                }
                _triggeredAction.ChangeLogId = null;
            }
        }

        protected void DeleteUserErrors(CalculationType type)
        {
            if (AllowDeleteUserErrors)
            {
                var id = _triggeredAction.Id;
                _unitOfWork.UserErrorRepository.DeleteByCalculationIdAndType(id, type);
            }
        }

        protected void DeleteHttpTriggerActions()
        {
            var triggeredActionId = _triggeredAction.Id;
            _unitOfWork.HttpTriggerActionsRepository.DeleteAllByTriggeredActionId(triggeredActionId);
        }
    }
}
