/*
 * Base for actions that tear down an aggregation and what is tied to it. DoInternalWork looks up
 * the aggregation for the action and stores it, with the action and unit of work, in private
 * properties that the helpers read. One transaction then removes the aggregation's webhook
 * definitions and its change log. In that same transaction, the SharePoint webhook and event
 * receivers are removed when no other definitions share their client state. A second transaction
 * deletes the aggregation's other actions; user errors and the subclass's own configuration are
 * then removed and saved. Subclasses supply DeleteConfiguration and may override
 * AllowDeleteUserErrors.
 */
namespace zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations {
    using System;
    using System.Linq;
    using System.Transactions;
    using Microsoft.SharePoint.Client;
    using zenririx.SPApps.Common.ServerActions;
    using zenririx.SPApps.Common.ServerExpressions;
    using zenririx.SPApps.Common.ServerUtilities.Extensions;
    using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
    using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations;
    using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects;
    using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Versions;
    using zenririx.SPNotifications.Actions.Aggregations.Calculations.Providers;
    using zenririx.SPNotifications.Actions.Common.DataObjects;
    using zenririx.SPNotifications.Actions.Definitions.Base.Exceptions;
    using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Calculating;
    using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values;
    using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Helpers;
    using zenririx.SPNotifications.Actions.Aggregations.Interfaces;
    using zenririx.SPNotifications.ActionsWebJob.Diagnostic;
    using zenririx.SPNotifications.Common;
    using zenririx.SPNotifications.Common.Expressions.CalculatedColumns.Validators;
    using zenririx.SPNotifications.Common.Expressions.HyperLinks;
    using zenririx.SPNotifications.Common.Expressions.HyperLinks.Interfaces;
    using zenririx.SPNotifications.Common.Extensions;
    using zenririx.SPNotifications.Common.Helpers;
    using zenririx.SPNotifications.Common.Interfaces;
    using zenririx.SPNotifications.Common.Providers;
    using zenririx.SPNotifications.Common.Values;
    using zenririx.SPNotifications.DataAccess;
    using zenririx.SPNotifications.DataAccess.Entities;
    using zenririx.SPNotifications.DataAccess.Entities.DataSourceExpressions;
    using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
    using zenririx.SPNotifications.Entities;
    using zenririx.SPNotifications.DataProviders;
    using zenririx.SPNotifications.Entities.Aggregations;
    using zenririx.SPNotifications.Entities.WebHooks;
    using WebJob.Actions.Aggregations.Calculations.Providers;
    using zenririx.SPNotifications.ActionsWebJob.Actions.WebHooks.ExpressionValidation.ValidatorProviders;
    public abstract class BaseDeleteAggregationAction : zenririx.SPNotifications.ActionsWebJob.Actions.BaseTransactionalAction{
        // The kind InitAggregationAction stores the aggregation's webhook definitions under.
        private zenririx.SPNotifications.DataAccess.Entities.ActionType[] subscribedChangeActionTypes = { zenririx.SPNotifications.DataAccess.Entities.ActionType.Aggregation };
        private readonly bool allowDeleteUserErrors;
        /// <summary>
        /// Gets or sets action
        /// </summary>
        private zenririx.SPNotifications.DataAccess.Entities.Action Action
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets WasFailed flag
        /// </summary>
        private bool WasFailed
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets unit of work
        /// </summary>
        private zenririx.SPNotifications.DataAccess.UnitOfWork UnitOfWork
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets aggregation
        /// </summary>
        private zenririx.SPNotifications.DataAccess.Entities.Aggregations.Aggregation Aggregation
        {
            get;
            set;
        }
        /// <summary>
        /// If true, it will also delete the user errors that this aggregation generated.
        /// </summary>
        protected virtual bool AllowDeleteUserErrors
        {
            get
            {
                return this.allowDeleteUserErrors;
            }
        }
        /// <summary>
        /// Called after user errors are removed; changes staged here are persisted by the Save that
        /// follows in DoInternalWork.
        /// </summary>
        protected abstract void DeleteConfiguration(zenririx.SPNotifications.DataAccess.UnitOfWork unitOfWork, zenririx.SPNotifications.DataAccess.Entities.Aggregations.Aggregation aggregation);
        public override void DoInternalWork(zenririx.SPNotifications.DataAccess.UnitOfWork unitOfWork, zenririx.SPNotifications.DataAccess.Entities.Action action, bool wasFailed)
        {
            // These properties must be set before the helper methods run, because the helpers read
            // them instead of taking parameters.
            this.UnitOfWork = unitOfWork;
            this.Action = action;
            this.WasFailed = wasFailed;
            this.Aggregation = unitOfWork.AggregationActionsRepository.GetAggregationByActionId(action.Id);
            // An action with no aggregation ends here, before any logging or deletion.
            if (this.Aggregation == default(zenririx.SPNotifications.DataAccess.Entities.Aggregations.Aggregation))
            {
                return;
            }

            // Log start event
            this.Logger = new AggregationActionLog(this.Aggregation, action, this.GetActionName());
            this.Logger.LogEvent(AggregationTelemetryEvents.AggregationActionStart);
            // The SharePoint calls made inside this scope are web requests. They are not rolled
            // back with the database work if Save or Complete fails.
            using (TransactionScope deleteAggregationtrans = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions {IsolationLevel = IsolationLevel.ReadUncommitted }))
            {
                // Deletes the web hook definitions for this calculation
                this.DeleteAllWebHooksByCalculationAndTypes(unitOfWork, this.Aggregation.Id);

                // Deletes webhook & subscriptions, EventReceivers and ChangeLog
                this.DeleteSPWebHookAndChangeLog();
                // Save must come before Complete; disposing a scope without Complete rolls its
                // work back.
                unitOfWork.Save();
                deleteAggregationtrans.Complete(); // commit everything
            }

            using (TransactionScope unitOfWorktrans = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadUncommitted }))
            {
                // Runs in its own scope after the first commits, so webhook and change-log removal
                // persists even if this step fails. Every action of the aggregation except the
                // running one is removed.
                unitOfWork.ActionsRepository.DeleteAggActionsExceptCurrent(this.Aggregation.Id, action.Id);
                unitOfWorktrans.Complete();
            }

            // These deletions are persisted only by the Save below, outside either transaction
            // scope.
            this.DeleteUserErrors(unitOfWork, this.Aggregation);
            this.DeleteConfiguration(unitOfWork, this.Aggregation);
            unitOfWork.Save();
            
            // Log end event
            this.Logger.LogEvent(AggregationTelemetryEvents.AggregationActionEnd);
        }

        private void DeleteAllWebHooksByCalculationAndTypes(zenririx.SPNotifications.DataAccess.UnitOfWork unitOfWork, int aggregationId)
        {
            // Only definitions whose source is this aggregation and whose type is in
            // subscribedChangeActionTypes are staged for deletion.
            var allWebHooks = unitOfWork.WebHookActionDefinitionRepository.GetBySourceIdAndActionTypes(aggregationId, this.subscribedChangeActionTypes);
            foreach (var webHook in allWebHooks)
            {
                unitOfWork.WebHookActionDefinitionRepository.Delete(webHook);
            }
        }

        private void DeleteSPWebHookAndChangeLog() 
        {
            var commonData = new
            {
                ClientContext = this.GetClientContext(this.Aggregation),
                ListId = this.Aggregation.SourceListId
            };

            // First throws if the action holds no lock. The lock key serves as the client state
            // key for finding webhook definitions.
            var lockObj = this.Action.Locks.First();
            // True only when every definition with that client state belongs to this aggregation
            // with a subscribed type. It is also true when none are found, since All on an empty
            // sequence returns true.
            var allItems = this.UnitOfWork.WebHookActionDefinitionRepository.
                GetByClientStateKey(lockObj.Key.ToString()).All(w => w.SourceId == this.Aggregation.Id && this.subscribedChangeActionTypes.Contains(w.ActionType));
            if (this.Aggregation.ChangeLog != null)
            {
                // When another source or type still uses the same client state, the SharePoint
                // webhook and event receivers stay in place. The change log below is still
                // deleted.
                if (allItems)
                {
                    var eventReceiversIdentifier = this.Aggregation.ChangeLog.EventRecieversIdentifier;
                    var webHookIdentifier = this.Aggregation.ChangeLog.WebHookId;

                    // First we delete SharePoint WebHook
                    if (webHookIdentifier != null)
                    {
                        // The async delete is blocked on with Wait, so a failure surfaces here as
                        // an AggregateException.
                        var webHookManager = new zenririx.SPNotifications.Common.Managers.WebHookManager(commonData.ClientContext);

                        // Delete webhook and subscriptions
                        webHookManager.DeleteListWebHookAsync(this.Aggregation.SourceListId.ToString(), webHookIdentifier).Wait();
                    }

                    // Get a provider for deleting the event receivers
                    var provider = new DeleteEventReceiversClientContextProvider(this.Aggregation);
                    // Event receivers are removed only when IsTrusted returns true and an
                    // identifier is stored. They are removed through a separate client context
                    // from the webhook deletion.
                    if (provider.IsTrusted() && eventReceiversIdentifier != null)
                    {
                        // Delete EventReceiver
                        ClientContext deleteCtx = provider.GetContext();
                        var currentListId = this.Aggregation.SourceListId;
                        var eventReceiversManager = new zenririx.SPNotifications.Common.Managers.EventReceiversManager(deleteCtx);

                        eventReceiversManager.DeleteReceivers(currentListId, eventReceiversIdentifier);
                    }
                }

                // Clean ChangeLogs
                this.UnitOfWork.ChangeLogRepository.Delete(this.Aggregation.ChangeLog);
            }
        }

        protected void DeleteUserErrors(zenririx.SPNotifications.DataAccess.UnitOfWork unitOfWork, zenririx.SPNotifications.DataAccess.Entities.CalculationBase calculation)
        {
            // Id and type together select the errors, so errors of other calculation types sharing
            // the id are kept.
            if (this.AllowDeleteUserErrors)
            {
                unitOfWork.UserErrorRepository.DeleteByCalculationIdAndType(calculation.Id, calculation.Type);
            }
        }
    }
}
