/*
 * Emails the tenant admins of a triggered action's solution that its HTTP trigger requests were
 * postponed, listing the job ids, and returns whether a mail was sent. It needs the triggered
 * action and an admin mail address; without either it returns false and sends nothing. Send
 * failures are caught and tracked in telemetry with the same substitution values plus the area and
 * destination, and they also return false.
 */
using System;
using System.Collections.Generic;
using System.Net;
using zenririx.SPApps.Common.ServerUtilities.Async;
using zenririx.SPApps.Common.ServerUtilities.Http;
using zenririx.SPApps.Common.ServerUtilities.Http.Configuration;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.ServerUtilities.Mail;
using zenririx.SPNotifications.Common.Models.Const;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;

namespace zenririx.SPNotifications.Common.Managers
{
    /// <summary>
    /// The notice 010's HttpTriggerPostponeJob sends and the code base misses, written from its call in the
    /// style of SendFailedActionExecutionErrorNotification: true only when a mail was handed to the sender.
    /// </summary>
    public partial class NotificationsMailSender
    {
        public bool SendPosponedHttpTriggerActionExecutionNotification(List<string> jobIds, int triggeredActionId, TriggeredAction triggeredAction)
        {
            if (triggeredAction == null)
            {
                return false;
            }

            // These values feed both the mail's detail rows and the telemetry properties; jobIds
            // are joined with ", ", so ["7", "9"] becomes "7, 9".
            var substitutions = new Dictionary<string, string>
            {
                { NotificationTemplateConst.TriggeredActionTitle, triggeredAction.Title },
                { NotificationTemplateConst.WebUrl, triggeredAction.WebUrl },
                { NotificationTemplateConst.ListUrl, triggeredAction.TargetListUrl },
                { "HTTP trigger requests", string.Join(", ", jobIds) },
            };
            // Blocks the calling thread until the admin address lookup completes; an empty result
            // means there is nobody to mail.
            var destination = AsyncHelpers.RunSync(() => GetMailFromTenantAdmins(triggeredAction.SolutionId, substitutions));
            if (string.IsNullOrEmpty(destination))
            {
                return false;
            }

            var emailNotificationConfig = new EmailConfiguration
            {
                Title = $"[Triggered Action: {triggeredAction.Title}] HTTP trigger requests postponed",
                Content = $@"<p>The HTTP trigger requests of the Triggered Action <strong>{WebUtility.HtmlEncode(triggeredAction.Title)}</strong> (id {triggeredActionId}) were not executed in time and have been postponed.</p>{GetSubstitutionsRow(substitutions)}<p>Further details about the Triggered Actions Errors can be found within the Zenririx®Services Tenant Admin portal.</p>",
                Destination = destination,
                Banner = System.Configuration.ConfigurationManager.AppSettings["Notifications.Logo.Banner"],
            };
            try
            {
                AsyncHelpers.RunSync(() => EmailNotificationHelper.SendPartnerEmail(emailNotificationConfig));
                return true;
            }
            catch (Exception ex)
            {
                // A copy of the substitutions is extended, so the dictionary used for the mail is
                // left unchanged.
                TelemetryLogger.TrackException(ex, new Dictionary<string, string>(substitutions)
                {
                    { ErrorName.Area, NotificationTemplateConst.SendingNotification },
                    { NotificationTemplateConst.Destination, destination },
                });
                return false;
            }
        }
    }
}
