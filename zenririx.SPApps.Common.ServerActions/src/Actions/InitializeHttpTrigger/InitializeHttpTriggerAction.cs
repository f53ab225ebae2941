/*
 * Publishes the incoming HTTP trigger's data as this action's outputs: headers, raw body, files,
 * and the body again, parsed as JSON when possible. All four are read from
 * ExecutionContext.HttpTriggerDataProvider, and the action completes synchronously.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.HttpTrigger;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.InitializeHttpTrigger
{
    public class InitializeHttpTriggerAction : BaseAction
    {

        public InitializeHttpTriggerAction(InitializeHttpTriggerActionData actionData, ExecuteActionsRunnerData runnerData)
          : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected InitializeHttpTriggerActionData ActionData { get; set; }

        protected override Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {

            var requestHeaders = this.ExecutionContext.HttpTriggerDataProvider.RequestHeaders;

            var requestBodyRaw = this.ExecutionContext.HttpTriggerDataProvider.RequestBody;
            // The raw text is kept as RequestBody alongside this parsed form, so both are
            // available downstream.
            var requestBodyJSON = ParseJsonOrString(requestBodyRaw);

            var requestFiles = this.ExecutionContext.HttpTriggerDataProvider.RequestFiles;

            InitializeHttpTriggerActionOutputs initializeHttpTriggerActionOutputs = new InitializeHttpTriggerActionOutputs()
            {
                RequestHeaders = requestHeaders,
                RequestBody = requestBodyRaw,
                RequestBodyJSON = requestBodyJSON,
                RequestFiles = requestFiles
            };

            SetOutput(initializeHttpTriggerActionOutputs);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null, empty or whitespace input unchanged, a JToken when the text is valid JSON,
        /// and the original string otherwise: "{\"a\":1}" gives a JObject, "42" a JValue, and
        /// "hello" stays a string.
        /// </summary>
        public object ParseJsonOrString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            try
            {

                return JToken.Parse(value);
            }
            catch (JsonReaderException)
            {

                return value;
            }
        }

        protected override BaseActionData GetActionData()
        {
            return ActionData;
        }

    }
}
