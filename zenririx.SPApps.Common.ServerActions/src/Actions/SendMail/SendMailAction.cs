/*
 * Runs the send-mail step of an action list through the SharePoint client object model. The
 * evaluated expression results for the SendMailActionData fields are looked up by property name.
 * The body is then either escaped to text or has its relative URLs made absolute against the host
 * of the current web. An EmailProperties request is queued on the execution context's
 * ClientContext and then executed. SendAsText comes straight from the action data and is not
 * evaluated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerActions.Managers;

namespace zenririx.SPApps.Common.ServerActions.Actions.SendMail
{
    public class SendMailAction : BaseAction
    {
        #region Constructors

        /// <summary>
        /// Stores the typed data that is also passed to the base; GetActionData returns this same
        /// instance.
        /// </summary>
        public SendMailAction(SendMailActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        #endregion

        protected SendMailActionData ActionData { get; set; }

        #region Methods

        /// <summary>
        /// The list item is not used; only the evaluation results shape the message.
        /// </summary>
        protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var evaluationResultModel = GetEvaluationResultModel(evaluationResults);

            await SendMailUsingClientContext(evaluationResultModel);

            return;
        }

        private string ConvertToPlainText(string htmlBody)
        {
            string value = SecurityElement.Escape(htmlBody);

            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            Regex replaceNewLine = new Regex(@"(?:\r\n|\r|\n)", RegexOptions.Multiline);

            return replaceNewLine.Replace(value, "<br>");
        }

        /// <summary>
        /// Each lookup uses the dictionary indexer, so a missing key throws KeyNotFoundException,
        /// and a null evaluation result becomes a null string. A null or empty body skips both
        /// conversions.
        /// </summary>
        private async Task SendMailUsingClientContext(Dictionary<string, ExpressionEvaluationResult> evaluationResultModel)
        {
            string body = (evaluationResultModel[nameof(SendMailActionData.Body)].EvaluationResult)?.ToString();

            if (!string.IsNullOrEmpty(body))
            {
                if (ActionData.SendAsText)
                {
                    body = ConvertToPlainText(body);
                }
                else
                {
                    // Relative links in an HTML body are rewritten as absolute ones on the host of
                    // the current web URL.
                    string hostUrl = UrlUtility.GetHostUrl(this.ExecutionContext.WebUrl);

                    body = MailContentRelativeUrlResolver.MakeAbsoluteUrls(body, hostUrl);
                }
            }

            await SendMailAsync(
                new EmailProperties
                {
                    BCC = ParseEmailAddressList((evaluationResultModel[nameof(SendMailActionData.BCC)].EvaluationResult)?.ToString()),
                    CC = ParseEmailAddressList((evaluationResultModel[nameof(SendMailActionData.CC)].EvaluationResult)?.ToString()),
                    To = ParseEmailAddressList((evaluationResultModel[nameof(SendMailActionData.To)].EvaluationResult)?.ToString()),
                    From = (evaluationResultModel[nameof(SendMailActionData.From)].EvaluationResult)?.ToString(),
                    Subject = (evaluationResultModel[nameof(SendMailActionData.Subject)].EvaluationResult)?.ToString(),
                    Body = body
                },
                ExecutionContext.ClientContext);
        }

        /// <summary>
        /// Utility.SendEmail only queues the call on the client context. Nothing reaches the server
        /// until ExecuteQueryRetryAsync runs, so any other requests pending on the same context go
        /// in the same batch.
        /// </summary>
        public static async Task SendMailAsync(EmailProperties emailProperties, ClientContext ctx)
        {
            Utility.SendEmail(ctx, emailProperties);

            await ctx.ExecuteQueryRetryAsync();
        }

        /// <summary>
        /// Returns an empty list rather than null for a missing value. Entries are split on ';' and
        /// are not trimmed.
        /// </summary>
        private List<string> ParseEmailAddressList(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return value.Split(';').ToList();
            }
            else
            {
                return new List<string>();
            }
        }

        protected override BaseActionData GetActionData()
        {
            return ActionData;
        }

        #endregion
    }
}
