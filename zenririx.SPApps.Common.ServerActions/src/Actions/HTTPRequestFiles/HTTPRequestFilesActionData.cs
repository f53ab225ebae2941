/*
 * Holds the JSON-bound settings of the multipart files request and creates its executor.
 * GetExpressionModels appends the URL, the form data, the file data and each header value, in that
 * order, to the base list so all of them are evaluated as expressions.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.HTTPRequest;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.HTTPRequestFiles
{
    public class HTTPRequestFilesActionData : BaseActionData
    {
        [JsonProperty("Url")]
        public string Url { get; set; }

        [JsonProperty("Data")]
        public string Data { get; set; }

        [JsonProperty("FilesData")]
        public string FilesData { get; set; }

        [JsonProperty("Headers")]
        public List<HeaderModel> Headers { get; set; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new HTTPRequestFilesAction(this, runnerData);
        }
        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> expressionModels = base.GetExpressionModels();

            expressionModels.Add(new ExpressionModel(Url));
            expressionModels.Add(new ExpressionModel(Data));
            expressionModels.Add(new ExpressionModel(FilesData));
            // Headers must not be null here; a null list throws NullReferenceException as the loop
            // starts.
            foreach (HeaderModel header in Headers)
            {
                expressionModels.Add(new ExpressionModel(header.Value));
            }

            return expressionModels;
        }
    }
}
