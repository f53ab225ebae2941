/*
 * Sends an email through SharePoint as a workflow action and reports what was sent.
 * ExecuteActionAsync copies the evaluated settings into a SendMailV2Args. SendGraphMailAsync then
 * checks the recipients into a Graph Message, flattens that into EmailProperties and hands it to
 * SendMailAction.SendMailAsync, and GetOutput turns the message back into the action's outputs. If
 * anything in the try block throws, the exception is tracked, SendFallbackMailAsync tries to mail
 * the error details to the fallback recipients, and the original exception is rethrown.
 * SendGraphMailAsync is static and takes the ExecutionContext as a parameter, so it needs no
 * action instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using zenririx.PartnerPortal.Connectors;
using zenririx.SPApps.Common.CamlQuery;
using zenririx.SPApps.Common.ServerActions.Actions.SendMail;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Managers;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities.AgentUtilities;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.ServerUtilities.Logger.LogHistory;
using Microsoft.Graph;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json;
using static zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight.TelemetryLogger;
using System.Runtime.ExceptionServices;
namespace zenririx.SPApps.Common.ServerActions.Actions.SendMailV2
{
    public class SendMailV2Action : BaseAction
    {
        private SendMailV2ActionData actionData;

        public SendMailV2Action(SendMailV2ActionData actionData, ExecuteActionsRunnerData runnerData)
      : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected SendMailV2ActionData ActionData
        {
            get
            {
                return this.actionData;
            }
            set
            {
                this.actionData = value;
            }
        }

        /// <summary>
        /// The item is used only for the ItemId telemetry dimension, and the null-conditional lets
        /// that dimension be null when no item is given.
        /// </summary>
        protected override async Task ExecuteActionAsync(Microsoft.SharePoint.Client.ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var model = GetEvaluationResultModel(evaluationResults);
            // Sender starts empty. SendGraphMailAsync replaces it with the first ReplyTo address
            // when one exists, and the error telemetry and fallback mail report whatever value it
            // holds when the failure happens.
            string sender = string.Empty;
            var sendMailArgs = new SendMailV2Args
            {
                Sender = sender,
                Subject = model["m_SendMail_Subject"].EvaluationResult,
                Body = model["m_SendMail_Content"].EvaluationResult,
                To = model["m_SendMail_To"].EvaluationResult,
                CC = model["m_SendMail_Cc"].EvaluationResult,
                BCC = model["m_SendMail_Bcc"].EvaluationResult,
                ReplyTo = model["m_SendMail_ReplyTo"].EvaluationResult,
                Attachments = model["m_SendMail_Attachments"].EvaluationResult,
                Fallback = model["m_SendMail_Fallback"].EvaluationResult,
                SendAsText = ActionData.SendAsText,
                SaveToSentItems = ActionData.SaveToSentItems
            };
            try
            {
                var output = await SendGraphMailAsync(sendMailArgs, ExecutionContext);
                SetOutput(output);
            }
            catch (Exception ex)
            {

                // Every value goes through a null-conditional ToString, so a missing setting gives
                // a null dimension instead of a second exception inside the handler.
                var customDimensions = new Dictionary<string, string>()
                {
                    { "ItemId", item?.Id.ToString() },
                    { "Sender", sendMailArgs.Sender },
                    { "m_SendMail_To", sendMailArgs.To?.ToString() },
                    { "m_SendMail_Subject", sendMailArgs.Subject?.ToString() },
                    { "m_SendMail_Cc", sendMailArgs.CC?.ToString() },
                    { "m_SendMail_Bcc", sendMailArgs.BCC?.ToString() },
                    { "m_SendMail_Content", sendMailArgs.Body?.ToString() },
                };
                TrackException(ex, customDimensions);
                // SendFallbackMailAsync catches and logs its own send errors, so a failed fallback
                // does not replace ex.
                await SendFallbackMailAsync(sendMailArgs, ex);
                // A bare throw rethrows ex with its original stack, so the caller still gets the
                // send failure even when the fallback mail went out.
                throw;
            }
        }

        public static async Task<SendMailV2ActionOutputs> SendGraphMailAsync(SendMailV2Args sendMailArgs, ExecutionContext executionContext)
        {
            var body = sendMailArgs.Body?.ToString();
            // Relative links are rewritten against the site host only for HTML bodies that have
            // content. Plain-text bodies and null or empty bodies pass through unchanged.
            if (!sendMailArgs.SendAsText && !string.IsNullOrEmpty(body))
            {
                string hostUrl = UrlUtility.GetHostUrl(executionContext.WebUrl);
                body = MailContentRelativeUrlResolver.MakeAbsoluteUrls(body, hostUrl);
            }

            Message mail = new Message
            {
                Subject = sendMailArgs.Subject?.ToString(),
                Body = new ItemBody { Content = body, ContentType = sendMailArgs.SendAsText ? BodyType.Text : BodyType.Html }
            };

            // The four recipient sets are parsed in the order To, CC, BCC, ReplyTo. The first
            // invalid set throws with the parser's message, so nothing is sent, and a valid result
            // is assigned as returned even if it is empty.
            var toResult = MailMessageBuilder.ParseRecipients(sendMailArgs.To);
            if (toResult.IsValid)
            {
                mail.ToRecipients = toResult.Recipients;
            }
            else
            {
                throw new Exception("Error in action SendMail: " + toResult.ErrorMessage);
            }

            var ccResult = MailMessageBuilder.ParseRecipients(sendMailArgs.CC);
            if (ccResult.IsValid)
            {
                mail.CcRecipients = ccResult.Recipients;
            }
            else
            {
                throw new Exception("Error in action SendMail: " + ccResult.ErrorMessage);
            }

            var bccResult = MailMessageBuilder.ParseRecipients(sendMailArgs.BCC);
            if (bccResult.IsValid)
            {
                mail.BccRecipients = bccResult.Recipients;
            }
            else
            {
                throw new Exception("Error in action SendMail: " + bccResult.ErrorMessage);
            }

            var replyToResult = MailMessageBuilder.ParseRecipients(sendMailArgs.ReplyTo);
            if (replyToResult.IsValid)
            {
                mail.ReplyTo = replyToResult.Recipients;
            }
            else
            {
                throw new Exception("Error in action SendMail: " + replyToResult.ErrorMessage);
            }

            // Only this EmailProperties is sent. It holds just the non-empty addresses, so display
            // names are dropped, and From takes the first ReplyTo address: ReplyTo recipients a@x
            // and b@x give From = a@x.
            var emailProps = new EmailProperties()
            {
                BCC = mail.BccRecipients?.Select(r => r.EmailAddress.Address).Where(a => !string.IsNullOrEmpty(a)),
                CC = mail.CcRecipients?.Select(r => r.EmailAddress.Address).Where(a => !string.IsNullOrEmpty(a)),
                To = mail.ToRecipients?.Select(r => r.EmailAddress.Address).Where(a => !string.IsNullOrEmpty(a)),
                From = mail.ReplyTo?.Select(r => r.EmailAddress.Address).Where(a => !string.IsNullOrEmpty(a)).FirstOrDefault(),
                Subject = mail.Subject ?? string.Empty,
                Body = body,
            };

            // This is the only send call on the success path, and it runs on the ClientContext
            // carried by executionContext.
            await SendMailAction.SendMailAsync(emailProps, executionContext.ClientContext);
            // Sender is overwritten only when a ReplyTo address exists, so the output's From shows
            // the address actually used as the sender.
            if (!string.IsNullOrEmpty(emailProps.From))
            {
                sendMailArgs.Sender = emailProps.From;
            }

            // No attachments are collected here, so the output's Attachments is always an empty
            // array.
            var _result = GetOutput(mail, new List<SPFileAttachment>(), sendMailArgs.Sender);

            return _result;
        }
        /// <summary>
        /// SendGraphMailAsync never sets Message.From, so on that path From comes from the sender
        /// string. Body is the content after link resolution, and IsSent is set to true without any
        /// check.
        /// </summary>
        private static SendMailV2ActionOutputs GetOutput(Message message, List<SPFileAttachment> attachments, string sender)
        {
            var _result = new SendMailV2ActionOutputs
            {
                From = message.From != null ? MailMessageBuilder.ConvertRecipientsToString(new[] { message.From }) : sender,
                ReplyTo = MailMessageBuilder.ConvertRecipientsToString(message.ReplyTo),
                To = MailMessageBuilder.ConvertRecipientsToString(message.ToRecipients),
                Cc = MailMessageBuilder.ConvertRecipientsToString(message.CcRecipients),
                Bcc = MailMessageBuilder.ConvertRecipientsToString(message.BccRecipients),
                Subject = message.Subject,
                Body = message.Body.Content,
                Attachments = attachments.Select(a => a.Guid).ToArray(),
                IsSent = true
            };

            return _result;
        }

        /// <summary>
        /// Tries to mail the error details to the Fallback recipients. It returns without sending
        /// when args is null, when Fallback is null (a telemetry event), when Fallback fails to
        /// parse (a log-history error) or when it parses to no recipients (a telemetry event).
        /// </summary>
        private async Task SendFallbackMailAsync(SendMailV2Args args, Exception ex)
        {
            if (args == null)
            {
                return;
            }

            if (args.Fallback == null)
            {
                TelemetryLogger.TrackEvent("SendMailAction: Fallback is not defined");
                return;
            }

            var fallbackRecipientResult = MailMessageBuilder.ParseRecipients(args.Fallback);
            if (!fallbackRecipientResult.IsValid)
            {
                WriteErrorToLogHistory("SendMail", $"Error when sending fallback email: {fallbackRecipientResult.ErrorMessage}");
                return;
            }

            if (fallbackRecipientResult.Recipients.Count == 0)
            {
                TelemetryLogger.TrackEvent("SendFallbackMailAsync: There is no recipients for fallback");
                return;
            }

            // The inner exception's message is appended when there is one, so wrapped errors keep
            // their cause in the mail.
            string exceptionMessage = ex.InnerException != null ? $"{ex.Message} (Inner exception: {ex.InnerException.Message}" : ex.Message;

            // The HTML body lists the exception text, the site URL and each argument passed
            // through Serialize, so null or unserializable values still appear as readable text.
            Message message = new Message
            {
                ToRecipients = fallbackRecipientResult.Recipients,
                Subject = $"Error when sending mail: {args.Subject} ",
                Body = new ItemBody
                {
                    ContentType = BodyType.Html,
                    Content = $@"<div>
    <p>An error occurred while sending mail:</p>
    <p>{exceptionMessage}</p>
    <p>Site Url: {ExecutionContext.WebUrl}</p>
    <p><em>SendMailArgs:</em></p>
    <ul>
    <li>Sender:<ul><li>{Serialize(args.Sender)}</li></ul</li>
        <li>To:<ul><li>{Serialize(args.To)}</li></ul</li>
        <li>CC:<ul><li>{Serialize(args.CC)}</li></ul</li>
        <li>BCC:<ul><li>{Serialize(args.BCC)}</li></ul</li>
        <li>ReplyTo:<ul><li>{Serialize(args.ReplyTo)}</li></ul</li>
        <li>Subject:<ul><li>{Serialize(args.Subject)}</li></ul</li>
        <li>SendAsText:<ul><li>{ActionData.SendAsText}</li></ul</li>
        <li>Attachments:<ul><li>{Serialize(args.Attachments)}</li></ul</li>
        <li>Body:<ul><li>{Serialize(args.Body)}</li></ul</li>
    </ul>
</div>"
                }

            };

            // Any failure of the fallback send is written to the log history and swallowed, so the
            // caller still sees only the original exception.
            try
            {
                var emailProps = new EmailProperties()
                {
                    To = message.ToRecipients.Select(e => e.EmailAddress.Address).Where(e => !string.IsNullOrEmpty(e)),
                    Subject = message.Subject,
                    Body = message.Body.Content,
                };
                await SendMailAction.SendMailAsync(emailProps, ExecutionContext.ClientContext);
            }
            catch (Exception exe)
            {
                string message2 = exe.Message;
                if (exe.InnerException != null)
                {
                    message2 += " (Inner exception: " + exe.InnerException.Message;
                }
                WriteErrorToLogHistory("SendMail", message2);
            }
        }

        /// <summary>
        /// Turns an argument into text for the fallback mail. Null gives "Null" and any other value
        /// gives its JSON, so the string abc appears as "abc" with quotes. If serialization throws,
        /// the result is "Unsupported Type: " plus the type name.
        /// </summary>
        private string Serialize(object val)
        {
            var str = string.Empty;
            if (val == null)
            {
                str = "Null";
            }
            else
            {
                try
                {
                    str = JsonConvert.SerializeObject(val);
                }
                catch (Exception)
                {
                    str = "Unsupported Type: " + val.GetType().Name;
                }
            }

            return str;
        }

        /// <summary>
        /// Carries the evaluated settings into SendGraphMailAsync. Each recipient property is
        /// handed to MailMessageBuilder.ParseRecipients as is, and Sender is rewritten during the
        /// send.
        /// </summary>
        public class SendMailV2Args
        {
            public string Sender { get; set; }
            public object ReplyTo { get; set; }
            public object To { get; set; }
            public object Subject { get; set; }
            public object CC { get; set; }
            public object BCC { get; set; }
            public object Body { get; set; }
            public object Attachments { get; set; }
            public object Fallback { get; set; }
            public bool SendAsText { get; set; }
            public bool SaveToSentItems { get; set; }
        }
    }
}
