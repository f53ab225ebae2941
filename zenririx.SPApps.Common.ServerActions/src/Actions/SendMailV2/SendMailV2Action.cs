/*
 * Turns a list item's evaluated expressions into one e-mail, sends it, and records what was sent
 * as the action's outputs. ExecuteActionAsync collects the evaluation results into SendMailV2Args
 * and passes them to SendGraphMailAsync. That method builds a Microsoft Graph Message as a common
 * model and parses every recipient list into it. It then sends either over SMTP or through
 * SendMailAction.SendMailAsync with the SharePoint client context.
 * EmailService.IsSendMailSmtpEnabled is checked again at each step, so the one setting picks the
 * sender, the transport and the transport for failure notices. When sending fails, the exception
 * is tracked, a notice goes to the fallback recipients, and the original exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.ServerUtilities.Mail;
using Newtonsoft.Json;
using Microsoft.Graph;
using System.Web;
using HttpUtility = System.Web.HttpUtility;

namespace zenririx.SPApps.Common.ServerActions.Actions.SendMailV2
{
    /// <summary>
    /// Represents the action for sending an email with version 2.
    /// </summary>
    public class SendMailV2Action : BaseAction
    {
        /// <summary>
        /// Backing field for ActionData; the constructor fills it with the same object it also
        /// passes to the base class.
        /// </summary>
        private SendMailV2ActionData actionData;

        /// <summary>
        /// Initializes a new instance of the <see cref="SendMailV2Action"/> class.
        /// </summary>
        /// <param name="actionData">The SendMailV2ActionData object containing the action data.</param>
        /// <param name="runnerData">The ExecuteActionsRunnerData object containing the runner data.</param>
        public SendMailV2Action(SendMailV2ActionData actionData, ActionsRunner.ExecuteActionsRunnerData runnerData)
            : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        /// <summary>
        /// Gets the SendMailV2 action data.
        /// </summary>
        protected SendMailV2ActionData ActionData
        {
            get { return actionData; }
            set { actionData = value; }
        }

        /// <summary>
        /// Runs one send for the given item: builds the arguments from the evaluation results,
        /// sends them, and stores the returned outputs with SetOutput only when the send succeeds.
        /// </summary>
        protected override async Task ExecuteActionAsync
            (Microsoft.SharePoint.Client.ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            // The model is indexed by the field-name constants of SendMailV2ActionData, so each
            // argument below reads the result of its own configured expression.
            var results = GetEvaluationResultModel(evaluationResults);

            // Stays empty unless SMTP is enabled; on the non-SMTP path SendGraphMailAsync replaces
            // it with the first ReplyTo address, if there is one.
            var sender = string.Empty;
            if (EmailService.IsSendMailSmtpEnabled())
            {
                sender = EmailService.GetSendMailSmtpSender().ToString();
            }
            else if (IsValueFileValue(results[SendMailV2ActionData.FromField].EvaluationResult))
            {
                // Only a warning is written to the log history here; the send still goes ahead
                // with an empty sender.
                WriteWarningToLogHistory("HistoryRes:SendMailV2Action:MailFileSenderWarning", "WarningRes:SendMailV2Action:MailFileSenderWarningDetail");
            }

            var args = new SendMailV2Args
            {
                Sender = sender,
                Subject = results[SendMailV2ActionData.SubjectField].EvaluationResult,
                Body = results[SendMailV2ActionData.BodyField].EvaluationResult,
                To = results[SendMailV2ActionData.ToField].EvaluationResult,
                CC = results[SendMailV2ActionData.CCField].EvaluationResult,
                BCC = results[SendMailV2ActionData.BCCField].EvaluationResult,
                ReplyTo = results[SendMailV2ActionData.ReplyToField].EvaluationResult,
                Attachments = results[SendMailV2ActionData.FromField].EvaluationResult,
                Fallback = results[SendMailV2ActionData.FallbackField].EvaluationResult,
                SendAsText = ActionData.SendAsText,
                SaveToSentItems = ActionData.SaveToSentItems,
            };
            try
            {
                // The static sender gets this action's ExecutionContext, which supplies the web
                // URL for link fixing and the client context for the non-SMTP path.
                var outputs = await SendGraphMailAsync(args, ExecutionContext);
                SetOutput(outputs);
            }
            catch (Exception exception)
            {
                // Each value here may be null, because of the null-conditional calls; item may be
                // null as well, and then ListItemId is null too.
                var properties = new Dictionary<string, string>
                    {
                        { "ListItemId", item?.Id.ToString() },
                        { "Sender", args.Sender },
                        { "To", args.To?.ToString() },
                        { "Subject", args.Subject?.ToString() },
                        { "CC", args.CC?.ToString() },
                        { "BCC", args.BCC?.ToString() },
                        { "Body", args.Body?.ToString() }
                    };

                TelemetryLogger.TrackException(exception, properties);

                // Runs before the rethrow, and it catches its own send errors, so the exception
                // rethrown below is still the original one.
                await SendSendMailV2FallbackAsync(args, exception);

                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Public and static, so it works only from its arguments. It throws on the first invalid
        /// recipient list and returns outputs only after a successful send.
        /// </summary>
        public static async Task<SendMailV2ActionOutputs> SendGraphMailAsync(SendMailV2Args sendMailArgs, ExecutionContext executionContext)
        {
            // Only correct relative URLs in the HTML body if the message is sent as HTML. 
            // Modals may introduce relative URLs in HTML rich text fields that need to be corrected to absolute URLs.
            var body = sendMailArgs.Body?.ToString();
            if (!sendMailArgs.SendAsText && !string.IsNullOrEmpty(body))
            {
                // The host part of the web URL is the base that relative links in the HTML body
                // are resolved against.
                var hostUrl = ServerAPI.Utilities.UrlUtility.GetHostUrl(executionContext.WebUrl);
                body = Managers.MailContentRelativeUrlResolver.MakeAbsoluteUrls(body, hostUrl);
            }
            
            // The Graph Message is only a carrier here: both branches below read the subject, body
            // and recipients from it.
            var graphMessage = new Message
            {
                Subject = sendMailArgs.Subject?.ToString(),
                Body = new ItemBody
                {
                    Content = body,
                    ContentType = sendMailArgs.SendAsText ? BodyType.Text : BodyType.Html,
                }
            };

            // The lists are parsed in the order To, CC, BCC, ReplyTo. The first invalid one
            // throws, with its name as a prefix; for example, a bad CC value gives "CC: " followed
            // by the parser's message. That exception reaches ExecuteActionAsync's catch and sets
            // off the fallback notice.
            var toResult = MailMessageBuilder.ParseRecipients(sendMailArgs.To);
            if (toResult.IsValid)
            {
                graphMessage.ToRecipients = toResult.Recipients;
            }
            else
            {
                throw new Exception("To: " + toResult.ErrorMessage);
            }

            var ccResult = MailMessageBuilder.ParseRecipients(sendMailArgs.CC);
            if (ccResult.IsValid)
            {
                graphMessage.CcRecipients = ccResult.Recipients;
            }
            else
            {
                throw new Exception("CC: " + ccResult.ErrorMessage);
            }

            var bccResult = MailMessageBuilder.ParseRecipients(sendMailArgs.BCC);
            if (bccResult.IsValid)
            {
                graphMessage.BccRecipients = bccResult.Recipients;
            }
            else
            {
                throw new Exception("BCC: " + bccResult.ErrorMessage);
            }

            var replyToResult = MailMessageBuilder.ParseRecipients(sendMailArgs.ReplyTo);
            if (replyToResult.IsValid)
            {
                graphMessage.ReplyTo = replyToResult.Recipients;
            }
            else
            {
                throw new Exception("ReplyTo: " + replyToResult.ErrorMessage);
            }

            // Attachments are loaded only on the SMTP path; the other path reports an empty
            // attachment list.
            List<SPFileAttachment> attachmentsList = null;

            if (EmailService.IsSendMailSmtpEnabled())
            {
                // The third argument, 26214400L, equals 25 × 1024 × 1024.
                attachmentsList = MailMessageBuilder.LoadAttachments(
                    sendMailArgs.Attachments,
                    executionContext,
                    26214400L
                );

                using MailMessage message = MailMessageBuilder.ToSmtpMessage(
                    graphMessage,
                    attachmentsList
                );

                // That method overwrites message.From with the configured SMTP sender before
                // sending.
                await SendMailSmtpMessageWithExchangeAuthorizationFallbackAsync(message);
                // message.From is read after the send, so the reported sender is the SMTP sender
                // that was actually used.
                return BuildOutputs(graphMessage, attachmentsList, message.From.ToString());
            }
            else
            {
                // Addresses are taken from each recipient's EmailAddress and empty ones are
                // dropped. From is the first non-empty ReplyTo address, or null when there is
                // none.
                var properties = new EmailProperties
                {
                    BCC = graphMessage.BccRecipients?.Select(recipient => recipient.EmailAddress.Address).Where(address => !string.IsNullOrEmpty(address)),
                    CC = graphMessage.CcRecipients?.Select(recipient => recipient.EmailAddress.Address).Where(address => !string.IsNullOrEmpty(address)),
                    To = graphMessage.ToRecipients?.Select(recipient => recipient.EmailAddress.Address).Where(address => !string.IsNullOrEmpty(address)),
                    From = graphMessage.ReplyTo?.Select(recipient => recipient.EmailAddress.Address).Where(address => !string.IsNullOrEmpty(address)).FirstOrDefault(),
                    Subject = graphMessage.Subject ?? string.Empty,
                    Body = body,
                };

                // The send is delegated to the older SendMail action's static helper, with the
                // SharePoint client context.
                await zenririx.SPApps.Common.ServerActions.Actions.SendMail.SendMailAction.SendMailAsync(properties, executionContext.ClientContext);

                // This writes to the caller's args object, so ExecuteActionAsync also sees the
                // ReplyTo-derived sender.
                if (!string.IsNullOrEmpty(properties.From))
                    sendMailArgs.Sender = properties.From;

                // graphMessage.From is never set in this method, so BuildOutputs falls back to the
                // sender string passed here.
                return BuildOutputs(graphMessage, new List<SPFileAttachment>(), sendMailArgs.Sender);
            }
        }

        /// <summary>
        /// Returns true only when FileResolver turns the value into a non-empty collection; a null
        /// value or any exception from the resolver gives false.
        /// </summary>
        private bool IsValueFileValue(object value)
        {
            try
            {
                return value is null ? false : new Managers.FileResolver(ExecutionContext).PrepareValue(value)?.Count > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Produces text for the failure notice: null becomes "undefined" and other values become
        /// JSON. When Json.NET throws, only the runtime type name is given, so one odd value cannot
        /// stop the notice.
        /// </summary>
        private string Serialize(object value)
        {
            string serialized = string.Empty;
            if (value == null)
            {
                serialized = "undefined";
            }
            else
            {
                try
                {
                    serialized = JsonConvert.SerializeObject(value);
                }
                catch (Exception)
                {
                    serialized = "unserializable object of type " + value.GetType().Name;
                }
            }

            return serialized;
        }

        /// <summary>
        /// Sends a fallback email notification for a Send Mail action that failed to send.
        /// </summary>
        /// <param name="sendMailArgs">The arguments containing the recipients.</param>
        /// <param name="exception">The exception thrown from the original action.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        private async Task SendSendMailV2FallbackAsync(SendMailV2Args sendMailArgs, Exception exception)
        {
            // Null arguments end the method quietly, with no telemetry event.
            if (sendMailArgs == null)
            {
                return;
            }
            else if (sendMailArgs.Fallback == null)
            {
                TelemetryLogger.TrackEvent("Skipping Send Failure Email without Fallback Recipients");
                return;
            }

            // An invalid fallback list is logged to the item's history, while an empty valid list
            // is only tracked in telemetry; in both cases no notice is sent.
            var recipientsResult = MailMessageBuilder.ParseRecipients(sendMailArgs.Fallback);
            if (recipientsResult.IsValid == false)
            {
                WriteErrorToLogHistory("HistoryRes:SendMailV2Action:FallbackSendErrorHistory", "Error parsing fallback recipients: " + recipientsResult.ErrorMessage);
                return;
            }
            else if (recipientsResult.Recipients.Count == 0) {
                TelemetryLogger.TrackEvent("Skipping Send Failure Email without Fallback Recipients");
                return;
            }

            // Only one level of inner exception is added; the wrapper thrown by the SMTP helper
            // puts its status-code text first and the SmtpException's message after it.
            var exceptionMessage = exception.InnerException != null ? $"{exception.Message} {exception.InnerException.Message}" : exception.Message;
            var message = new Message
            {
                ToRecipients = recipientsResult.Recipients,
                Subject = string.Format("Send Mail Failure Notification: {0}", sendMailArgs.Subject)
            };
            // Every value placed in the HTML is HTML-encoded except the SendAsText flag. The
            // original body is serialized to JSON first, so any HTML in it shows as text, not as
            // markup.
            message.Body = new ItemBody
            {
                ContentType = BodyType.Html,
                Content = string.Format(
            @"
                <p>A send mail action failed with the following error: {0}.</p>
                <p>Context:</p>
                <ul>
                    <li>Web URL: {1}</li>
                    <li>Sender: {2}</li>
                    <li>To: {3}</li>
                    <li>CC: {4}</li>
                    <li>BCC: {5}</li>
                    <li>ReplyTo: {6}</li>
                    <li>Subject: {7}</li>
                    <li>SendAsText: {8}</li>
                    <li>Attachments: {9}</li>
                    <li>Body: {10}</li>
                </ul>
                ",
                    HttpUtility.HtmlEncode(exceptionMessage),
                    HttpUtility.HtmlEncode(ExecutionContext.WebUrl),
                    HttpUtility.HtmlEncode(Serialize(sendMailArgs.Sender)),
                    HttpUtility.HtmlEncode(Serialize(sendMailArgs.To)),
                    HttpUtility.HtmlEncode(Serialize(sendMailArgs.CC)),
                    HttpUtility.HtmlEncode(Serialize(sendMailArgs.BCC)),
                    HttpUtility.HtmlEncode(Serialize(sendMailArgs.ReplyTo)),
                    HttpUtility.HtmlEncode(Serialize(sendMailArgs.Subject)),
                    ActionData.SendAsText,
                    HttpUtility.HtmlEncode(Serialize(sendMailArgs.Attachments)),
                    HttpUtility.HtmlEncode(Serialize(sendMailArgs.Body)))
            };

            // Errors from sending the notice are written to the log history and never rethrown, so
            // they cannot hide the original failure.
            try
            {
                if (EmailService.IsSendMailSmtpEnabled())
                {
                    using MailMessage smtpMessage = MailMessageBuilder.ToSmtpMessage(message, null);
                    // No attachments are passed, and the SMTP helper sets the From address, just
                    // as it does for normal sends.
                    await SendMailSmtpMessageWithExchangeAuthorizationFallbackAsync(smtpMessage);
                    WriteSuccessToLogHistory("History:SendMailV2Action:FallbackSendSuccessHistory" + MailMessageBuilder.ConvertRecipientsToString(message.ToRecipients));
                }
                else
                {
                    // The notice never sets ReplyTo, so From is null on this path.
                    var properties = new EmailProperties
                    {
                        BCC = message.BccRecipients?.Select(recipient => recipient.EmailAddress.Address).Where(address => !string.IsNullOrEmpty(address)),
                        CC = message.CcRecipients?.Select(recipient => recipient.EmailAddress.Address).Where(address => !string.IsNullOrEmpty(address)),
                        To = message.ToRecipients?.Select(recipient => recipient.EmailAddress.Address).Where(address => !string.IsNullOrEmpty(address)),
                        From = message.ReplyTo?.Select(recipient => recipient.EmailAddress.Address).Where(address => !string.IsNullOrEmpty(address)).FirstOrDefault(),
                        Subject = message.Subject.ToString(),
                        Body = message.Body.Content,
                    };
                    
                    await zenririx.SPApps.Common.ServerActions.Actions.SendMail.SendMailAction.SendMailAsync(
                        properties,
                        ExecutionContext.ClientContext);
                    WriteSuccessToLogHistory("History:SendMailV2Action:FallbackSendSuccessHistory" + MailMessageBuilder.ConvertRecipientsToString(message.ToRecipients));
                }

            }
            catch (Exception fallbackException)
            {
                // The notice's own error is joined with one level of inner message, just as the
                // original error was joined above.
                string fullExceptionMessage = fallbackException.Message;
                if (fallbackException.InnerException != null)
                {
                    fullExceptionMessage += " " + fallbackException.InnerException.Message;
                }
                WriteErrorToLogHistory("HistoryRes:SendMailV2Action:FallbackSendErrorHistory", fullExceptionMessage);
            }
        }

        /// <summary>
        /// From is taken from message.From when it is set, otherwise from the sender argument.
        /// IsSent is always true, because this is called only after a send has returned.
        /// </summary>
        private static SendMailV2ActionOutputs BuildOutputs(Message message, List<SPFileAttachment> attachments, string sender = null)
        {
            return new SendMailV2ActionOutputs
            {
                From = message.From != null ? MailMessageBuilder.ConvertRecipientsToString(new Recipient[] { message.From }) : sender,
                ReplyTo = MailMessageBuilder.ConvertRecipientsToString(message.ReplyTo),
                To = MailMessageBuilder.ConvertRecipientsToString(message.ToRecipients),
                Cc = MailMessageBuilder.ConvertRecipientsToString(message.CcRecipients),
                Bcc = MailMessageBuilder.ConvertRecipientsToString(message.BccRecipients),
                Subject = message.Subject,
                Body = message.Body.Content,
                Attachments = attachments.Select((attachment) => attachment.FileName).ToArray(),
                IsSent = true
            };
        }

        /// <summary>
        /// Sends an SMTP email message from the configured SMTP sender using the configured SMTP client.
        /// </summary>
        /// <param name="message">The mail message to be sent.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        /// <exception cref="Exception">Thrown if no SMTP client is available or the SMTP client fails to send the email.</exception>
        private static async Task SendMailSmtpMessageWithExchangeAuthorizationFallbackAsync(MailMessage message)
        {
            // Whatever From the message carried is replaced, so SMTP mail always goes out from the
            // configured sender.
            message.From = EmailService.GetSendMailSmtpSender();

            using SmtpClient client = EmailService.CreateSmtpClient() ?? throw new Exception("SMTP client failed to send email.");

            try
            {
                // SmtpClient.Send blocks, so it runs on a thread-pool thread to keep the caller
                // asynchronous.
                await Task.Run(() => client.Send(message));
            }
            catch (SmtpException smtpException)
            {
                // The SmtpException stays as the inner exception, so the fallback notice can show
                // both the status-code text and its message.
                var errorMessage = string.Format("SMTP Error: {0} - {1}", smtpException.StatusCode, smtpException.Message);
                throw new Exception(errorMessage, smtpException);
            }
        }

        /// <summary>
        /// Represents the arguments for sending an email using version 2.
        /// </summary>
        public class SendMailV2Args
        {
            /// <summary>
            /// These fields are object-typed because they hold expression results as they are;
            /// ParseRecipients, ToString and Serialize each turn them into the form they need.
            /// </summary>
            private string sender;
            private object replyTo;
            private object to;
            private object subject;
            private object cc;
            private object bcc;
            private object body;
            private object attachments;
            private object fallback;
            private bool sendAsText;
            private bool saveToSentItems;

            /// <summary>
            /// Gets or sets the sender of the email.
            /// </summary>
            public string Sender
            {
                get { return sender; }
                // Set from the SMTP sender by ExecuteActionAsync, and replaced by the first
                // ReplyTo address after a non-SMTP send.
                set { sender = value; }
            }

            /// <summary>
            /// Gets or sets the ReplyTo address for the email.
            /// </summary>
            public object ReplyTo
            {
                get { return replyTo; }
                set { replyTo = value; }
            }

            /// <summary>
            /// Gets or sets the recipient of the email.
            /// </summary>
            public object To
            {
                get { return to; }
                set { to = value; }
            }

            /// <summary>
            /// Gets or sets the subject of the email.
            /// </summary>
            public object Subject
            {
                get { return subject; }
                set { subject = value; }
            }

            /// <summary>
            /// Gets or sets the CC recipients of the email.
            /// </summary>
            public object CC
            {
                get { return cc; }
                set { cc = value; }
            }

            /// <summary>
            /// Gets or sets the BCC recipients of the email.
            /// </summary>
            public object BCC
            {
                get { return bcc; }
                set { bcc = value; }
            }

            /// <summary>
            /// Gets or sets the body of the email.
            /// </summary>
            public object Body
            {
                get { return body; }
                set { body = value; }
            }

            /// <summary>
            /// Gets or sets the attachments of the email.
            /// </summary>
            public object Attachments
            {
                get { return attachments; }
                set { attachments = value; }
            }

            /// <summary>
            /// Gets or sets the fallback recipient of the email.
            /// </summary>
            public object Fallback
            {
                // A null value means no failure notice is sent when sending fails.
                get { return fallback; }
                set { fallback = value; }
            }

            /// <summary>
            /// Gets or sets a value indicating whether the email should be sent as text.
            /// </summary>
            public bool SendAsText
            {
                get { return sendAsText; }
                set { sendAsText = value; }
            }

            /// <summary>
            /// Gets or sets a value indicating whether the email should be saved to sent items.
            /// </summary>
            public bool SaveToSentItems
            {
                get { return saveToSentItems; }
                set { saveToSentItems = value; }
            }
        }
    }
}
