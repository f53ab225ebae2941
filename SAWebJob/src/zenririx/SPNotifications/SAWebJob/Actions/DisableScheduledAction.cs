/*
 * Disables a scheduled action. It sets the Disabled flag, clears the disabling marker in the
 * action's Info JSON and saves, then calls RemoveJobAsync with the action id. Unless Info asks
 * otherwise, it emails a deactivation notice with the last error text. Success is tracked as a
 * telemetry event; any failure is tracked with the action id and rethrown.
 */
using Newtonsoft.Json;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Quartz;

namespace zenririx.SPNotifications.SAWebJob.Actions
{
    public class DisableScheduledAction : BaseDeleteScheduledAction
    {
        /// <summary>
        /// Null when the one-argument constructor is used, so the email then receives a null error
        /// text.
        /// </summary>
        private readonly string lastError;
        public DisableScheduledAction(IScheduler scheduler, string lastErrorMsg) : this(scheduler)
        {
            lastError = lastErrorMsg;
        }

        public DisableScheduledAction(IScheduler scheduler) : base(scheduler)
        {
        }

        public string LastError => lastError;

        public override async Task DoInternalWorkAsync(UnitOfWork unitOfWork, ScheduledAction scheduledAction)
        {
            string actionId = scheduledAction.Id.ToString();
            try
            {
                // Read before DeleteConfiguration rewrites Info.
                var doNotSendEmail = InfoModel.FromJson(scheduledAction.Info).DoNotSendEmailOnDisable;
                // Saved before the job removal and the email, so if either of them throws, the
                // action stays disabled in storage.
                DeleteConfiguration(unitOfWork, scheduledAction);
                await RemoveJobAsync(scheduledAction.Id);
                if (doNotSendEmail == false)
                {
                    SendEmail(scheduledAction, LastError);

                }
                TelemetryLogger.TrackEvent("SAWJ: Deactivate", new Dictionary<string, string> {
                    { "actionId", actionId },
                    { "actionAsJson", JsonConvert.SerializeObject(scheduledAction) } }, null);
            }
            catch (Exception ex)
            {
                TelemetryLogger.TrackException(ex,
                    new Dictionary<string, string> {
                        { "actionId", actionId },
                        { "action", "SAWJ: Deactivate" }
                    });
                // Rethrowing keeps the stack trace and lets the caller see the deactivation as
                // failed.
                throw;
            }
        }

        protected override void DeleteConfiguration(UnitOfWork unitOfWork, ScheduledAction scheduledAction)
        {
            scheduledAction.Disabled = true;
            // Removes the marker that makes QuartzJob skip runs as being disabled; from here on,
            // the Disabled flag alone keeps the action from running.
            scheduledAction.Info = InfoModel.RemoveDisablingFlag(scheduledAction.Info);
            unitOfWork.Save();
        }

        private static void SendEmail(ScheduledAction scheduledAction, string lastError) =>
            new NotificationsMailSender().SendScheduledActionDeactivated(scheduledAction, lastError);
    }
}
