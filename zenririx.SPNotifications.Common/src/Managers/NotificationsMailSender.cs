/*
 * Builds and sends HTML e-mail notices when a calculation, triggered action or scheduled action is
 * deactivated or fails to run. Each public method fills a dictionary of label-to-value pairs,
 * renders it as an encoded HTML block inside the body, and resolves a destination address before
 * sending. The deactivation reason comes first from the latest stored user error, then from the
 * item's serialized Info. The async helpers run synchronously. A send failure is logged to
 * telemetry with the pairs instead of being thrown, and nothing is sent when no destination is
 * configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerUtilities.Async;
using zenririx.SPApps.Common.ServerUtilities.Http;
using zenririx.SPApps.Common.ServerUtilities.Http.Configuration;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.ServerUtilities.Mail;
using zenririx.Common.ServiceData;
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.SPAccessProvider;
using zenririx.PartnerPortal.Connectors;
using zenririx.PartnerPortal.Connectors.Entities;
using zenririx.SPNotifications.Common.Extensions;
using zenririx.SPNotifications.Common.Helpers;
using zenririx.SPNotifications.Common.Models.Const;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;

namespace zenririx.SPNotifications.Common.Managers
{
    public partial class NotificationsMailSender
    {
        /// <summary>
        /// Maps calculation types to the display names used in subjects and body text. Types not
        /// listed fall back to "Item" in GetSolutionType.
        /// </summary>
        private static readonly Dictionary<CalculationType, string> _calculationTypeNamesDictionary = new Dictionary<CalculationType, string>
        {
            { CalculationType.Calculation, "Calculation" },
            { CalculationType.QueryCalculation, "Query Calculation" },
            { CalculationType.FileContentCalculation, "File Content Calculation" },
            { CalculationType.TriggeredAction, "Triggered Action" },
        };


        /// <summary>
        /// Sends a deactivation notice for a calculation-like item, using its type for both the
        /// error lookup and the display name. The caller supplies hostFieldName, which is shown as
        /// the target column.
        /// </summary>
        public void SendCalculationDeactivated<T>(T calculation, string hostFieldName) where T : IRetrievableConfiguration, IInitCalculationInfo, ITargetableConfiguration
        {
            var error = GetDeactivationError(calculation);

            // Keys become bold labels and values become the text in the block built by
            // GetSubstitutionsRow. The same dictionary is attached to telemetry if sending fails.
            Dictionary<string, string> substitutions = new Dictionary<string, string>
            {
                { NotificationTemplateConst.WebUrl, calculation.WebUrl },
                { NotificationTemplateConst.ListUrl, calculation.TargetListUrl },
                { NotificationTemplateConst.TargetColumnName, hostFieldName },
                { NotificationTemplateConst.DeactivationError, error },
            };

            var solutionType = GetSolutionType(calculation.GetCalculationType());

            // The solution type placed in the subject and body always comes from the fixed name
            // table or is "Item".
            SendSolutionStateNotificationIfNeeded(calculation.SolutionId,
                $"{solutionType} Has Been Deactivated",
                $@"<p>Your <strong>{solutionType}</strong> has been deactivated. The reason is provided below.</p>{GetSubstitutionsRow(substitutions)}<p>Please contact your Zenririx®Services team for further investigation.</p><p>Additional details about your deactivated {solutionType} can be found within your Zenririx®Services Tenant Admin portal :</p>",
                substitutions);
        }

        /// <summary>
        /// The title goes both into the detail rows and, HTML-encoded, into the body's lead
        /// sentence.
        /// </summary>
        public void SendTriggeredActionDeactivated(TriggeredAction action)
        {
            var error = GetDeactivationError(action);

            Dictionary<string, string> substitutions = new Dictionary<string, string>
            {
                { NotificationTemplateConst.TriggeredActionTitle, action.Title },
                { NotificationTemplateConst.WebUrl, action.WebUrl },
                { NotificationTemplateConst.ListUrl, action.TargetListUrl },
                { NotificationTemplateConst.DeactivationError, error },
            };

            SendSolutionStateNotificationIfNeeded(action.SolutionId,
                $"Triggered Action Deactivated",
                $@"<p>The Triggered Action <strong>{WebUtility.HtmlEncode(action.Title)}</strong> has been deactivated. The reason is provided below.</p>{GetSubstitutionsRow(substitutions)}<p>Further details about the Triggered Actions Errors, including any errors, can be found within the Zenririx®Services Tenant Admin portal.</p>",
                substitutions);
        }

        /// <summary>
        /// Resolves the reason text for an item. The last entry the repository returns for the
        /// item's type and id is used first. If there is none, or its message is empty, the Error
        /// field parsed from the item's Info JSON is used. If both are empty, the result is an
        /// empty string.
        /// </summary>
        private string GetDeactivationError(IInitCalculationInfo s)
        {
            string error = string.Empty;
            // The unit of work is disposed before the Info fallback runs, so the data scope covers
            // only the stored-error lookup.
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                var userError = unitOfWork.UserErrorRepository.Get(s.GetCalculationType(), s.Id).LastOrDefault();

                if (userError != null)
                {
                    error = userError.ErrorMessage;
                }
            }

            if (string.IsNullOrEmpty(error))
            {
                var info = InfoModel.FromJson(s.Info);

                if (!string.IsNullOrEmpty(info.Error))
                {
                    error = info.Error;
                }
            }

            return error;
        }

        /// <summary>
        /// Unlike the other deactivation paths, the error text is passed in by the caller rather
        /// than looked up. The human-readable schedule text is added as an extra row.
        /// </summary>
        public void SendScheduledActionDeactivated(ScheduledAction action, string lastError)
        {
            Dictionary<string, string> substitutions = new Dictionary<string, string>
            {
                { NotificationTemplateConst.TriggeredActionTitle, action.Title },
                { NotificationTemplateConst.CronText, action.CronHumanText },
                { NotificationTemplateConst.WebUrl, action.WebUrl },
                { NotificationTemplateConst.ListUrl, action.TargetListUrl },
                { NotificationTemplateConst.DeactivationError, lastError },
            };

            SendSolutionStateNotificationIfNeeded(action.SolutionId,
                $@"Scheduled Action Deactivated",
                $@"<p>The Triggered Action <strong>{WebUtility.HtmlEncode(action.Title)} </strong> has been deactivated. The reason is provided below.</p>{GetSubstitutionsRow(substitutions)}<p>Further details about the Scheduled Actions Errors, including any errors, can be found within the Zenririx®Services Tenant Admin portal.</p>", substitutions);
        }

        /// <summary>
        /// Each pair becomes a paragraph holding the encoded key in bold, a line break, then the
        /// encoded value, all wrapped in one div. For example, the pair ("Key", "a&amp;b") yields a
        /// bold Key label followed by a&amp;amp;b. An empty dictionary yields an empty div.
        /// </summary>
        private string GetSubstitutionsRow(IDictionary<string, string> substitutions)
        {
            string substitutionsRowStr = string.Empty;

            foreach (var item in substitutions)
            {
                // Encoding both key and value keeps characters such as < and & in URLs or error
                // text from being read as markup.
                substitutionsRowStr += $"<p><b>{WebUtility.HtmlEncode(item.Key)}</b><br>{WebUtility.HtmlEncode(item.Value)}<p>";
            }

            return $"<div>{substitutionsRowStr}</div>";
        }

        /// <summary>
        /// Shared send path for the three deactivation notices. It builds and sends the mail with
        /// the configured banner only when the destination is non-empty. Failures are logged and
        /// not rethrown, so callers get no signal that the mail was not sent.
        /// </summary>
        private void SendSolutionStateNotificationIfNeeded(Guid solutionId, string title, string content, IDictionary<string, string> substitutions)
        {
            // RunSync blocks the calling thread until the async lookup finishes, because this
            // method and its callers are synchronous.
            string destination = AsyncHelpers.RunSync(() => GetMailFromTenantAdmins(solutionId, substitutions));

            if (!string.IsNullOrEmpty(destination))
            {
                EmailConfiguration emailNotificationConfig = new EmailConfiguration
                {
                    Title = title,
                    Content = content,
                    Destination = destination,
                    Banner = System.Configuration.ConfigurationManager.AppSettings["Notifications.Logo.Banner"],
                };

                try
                {
                    AsyncHelpers.RunSync(() => EmailNotificationHelper.SendPartnerEmail(emailNotificationConfig));
                }
                catch (Exception ex)
                {
                    // The pairs are copied into a new dictionary, so the area and destination
                    // entries are added for logging without changing the caller's dictionary.
                    TelemetryLogger.TrackException(ex, new Dictionary<string, string>(substitutions)
                    {
                        { ErrorName.Area, NotificationTemplateConst.SendingNotification },
                        { NotificationTemplateConst.Destination, destination },
                    });
                }
            }
        }

        /// <summary>
        /// Returns the display name for a type, or "Item" when the type is missing from the table
        /// or maps to an empty name. Example: QueryCalculation gives "Query Calculation".
        /// </summary>
        private string GetSolutionType(CalculationType value)
        {
            var defaultValue = "Item";

            if (_calculationTypeNamesDictionary.TryGetValue(value, out var name) && !string.IsNullOrEmpty(name))
            {
                defaultValue = name;
            }

            return defaultValue;
        }

        /// <summary>
        /// Returns true only when a destination was found and the send completed without an
        /// exception. Items that do not implement IInitCalculationInfo get no mail and return
        /// false. Optional interfaces are checked at run time, so the list URL and target column
        /// rows appear only when the item supports them.
        /// </summary>
        public bool SendFailedActionExecutionErrorNotification<T>(T calculation)
            where T : IRetrievableConfiguration
        {
            var created = false;

            var initCalculation = calculation as IInitCalculationInfo;

            if (initCalculation != null)
            {
                var substitutions = new Dictionary<string, string>();

                var calculationType = initCalculation.GetCalculationType();
                var type = GetSolutionType(calculationType);

                // Stays empty unless the item exposes a target column, and the empty value selects
                // the shorter subject below.
                var targetField = string.Empty;

                substitutions[NotificationTemplateConst.WebUrl] = calculation.WebUrl;

                if (calculation is ITargetableConfiguration)
                {
                    substitutions[NotificationTemplateConst.ListUrl] = ((ITargetableConfiguration)calculation).TargetListUrl;
                }

                if (calculation is ITargetFieldContainer)
                {
                    targetField = ((ITargetFieldContainer)calculation).TargetColumnName;
                    substitutions[NotificationTemplateConst.TargetColumnName] = targetField;
                }

                substitutions[NotificationTemplateConst.DeactivationError] = GetDeactivationError(initCalculation);

                // Example: a Calculation with target column Total gives "[Source Item Type:
                // Calculation Target Field: Total] has failed". Without a column, it gives
                // "[Source Item Type: Calculation] has failed".
                string title = string.IsNullOrEmpty(targetField) ? $"[Source Item Type: {type}] has failed" : $"[Source Item Type: {type} Target Field: {targetField}] has failed";

                var content = string.Empty;

                // Triggered actions get their title added and wording about execution. Every other
                // type gets wording about content that could not be transformed.
                if (calculationType == CalculationType.TriggeredAction)
                {
                    // The cast through object requires that an item reporting the TriggeredAction
                    // type is a TriggeredAction instance. Any other instance throws
                    // InvalidCastException here.
                    substitutions[NotificationTemplateConst.TriggeredActionTitle] = ((TriggeredAction)(object)calculation).Title;
                    content = $@"<p>A {type} has failed. The Triggered Action has failed to be executed.</p>{GetSubstitutionsRow(substitutions)}<p>Further details about the {type} Errors can be found within the Zenririx®Services Tenant Admin portal :</p>";
                }
                else
                {
                    content = $@"<p>A {type} has failed. The Calculation has failed to be executed as the provided content could not be transformed into the expected format.</p>{GetSubstitutionsRow(substitutions)}<p>Please verify the content of the targeted column used with the {type}</p>";
                }
                // The send logic is repeated here rather than calling
                // SendSolutionStateNotificationIfNeeded, because that method returns nothing and
                // this one must report the outcome through created.
                var destination = AsyncHelpers.RunSync(() => GetMailFromTenantAdmins(calculation.SolutionId, substitutions));

                if (!string.IsNullOrEmpty(destination))
                {
                    EmailConfiguration emailNotificationConfig = new EmailConfiguration
                    {
                        Title = title,
                        Content = content,
                        Destination = destination,
                        Banner = System.Configuration.ConfigurationManager.AppSettings["Notifications.Logo.Banner"],
                    };

                    try
                    {
                        AsyncHelpers.RunSync(() => EmailNotificationHelper.SendPartnerEmail(emailNotificationConfig));
                        // Set only after the send returns, so an exception leaves the result
                        // false.
                        created = true;
                    }
                    catch (Exception ex)
                    {
                        TelemetryLogger.TrackException(ex, new Dictionary<string, string>(substitutions)
                        {
                            { ErrorName.Area, NotificationTemplateConst.SendingNotification },
                            { NotificationTemplateConst.Destination, destination },
                        });
                    }
                }
            }

            return created;
        }

        /// <summary>
        /// The destination is read from the DefaultTenantAdminEmailsForErrorNotifications app
        /// setting. A missing setting gives null, which callers treat as no recipient, so they skip
        /// sending.
        /// </summary>
        private async Task<string> GetMailFromTenantAdmins(Guid solutionId, IDictionary<string, string> substitutions)
        {
            var mail = System.Configuration.ConfigurationManager.AppSettings["DefaultTenantAdminEmailsForErrorNotifications"];

            return mail;
        }
    }
}
