/*
 * Runs one scheduled-action queue message. It gets a scheduler, asks the factory for the action
 * matching ActionType, reads the action id from the payload, and executes that action. Each
 * failure is logged and rethrown, so the queue host still sees it.
 */
using System;
using System.Collections.Generic;
using zenririx.Common.Queue.QueueMessage.Handlers;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.SAWebJob.Actions;

namespace zenririx.SPNotifications.SAWebJob.QueueMessages.QueueMessageHandlers
{
    public class ScheduledActionMessageHandler : BaseMessageHandler
    {
        private ScheduledActionsActionType _actionType;

        public ScheduledActionMessageHandler()
        {
        }

        public ScheduledActionsActionType ActionType
        {
            get { return _actionType; }
            set { _actionType = value; }
        }

        public override async System.Threading.Tasks.Task ExecuteAsync(Dictionary<string, object> data)
        {
            try
            {
				var scheduler = await SchedulerProvider.GetSchedulerAsync(true);
                BaseScheduledAction action = new ScheduledActionFactory().CreateAction(ActionType, scheduler);

                // The payload must hold MessageAttribues.ActionId as a Guid string. A missing key
                // or a bad format throws here and is logged only by the outer catch, without the
                // id.
                var actionId = new Guid(data[MessageAttribues.ActionId].ToString());

                try
                {
                    await action.ExecuteAsync(actionId);
                }
                catch (System.Exception exc)
                {
                    TelemetryLogger.TrackException(exc, new Dictionary<string, string>
                    {
                        { "SubMethod", "ExecuteAction" },
                        { MessageAttribues.ActionId, actionId.ToString() }
                    });
                    throw exc;
                }
            }
            catch (System.Exception exc)
            {
                // This catch also receives action failures that the inner catch already logged, so
                // those are tracked twice.
                TelemetryLogger.TrackException(exc, new Dictionary<string, string>
                {
                    { "Method", "scheduledAction ExecuteAction" }
                });
                throw;
            }
        }
    }
}
