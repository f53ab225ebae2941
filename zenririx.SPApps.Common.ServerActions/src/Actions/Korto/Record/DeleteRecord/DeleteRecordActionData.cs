/*
 * Holds the settings for the Korto delete-record action, read from JSON under the property names,
 * and hands them to DeleteRecordAction. Only ApiKey, ExternalRecordId and RecordId are registered
 * as expressions. KortoTenantUrl is not registered, and the action reads it straight from this
 * object.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Record.DeleteRecord
{
    public class DeleteRecordActionData : ListActionData, IKortoActionData
    {
        [JsonProperty("KortoTenantUrl")]
        public string KortoTenantUrl { get; set; }

        [JsonProperty(nameof(ApiKey))]
        public string ApiKey { get; set; }

        [JsonProperty(nameof(ExternalRecordId))]
        public string ExternalRecordId { get; set; }

        [JsonProperty(nameof(RecordId))]
        public string RecordId { get; set; }

        /// <summary>
        /// Each call creates a new executor bound to this data object.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new DeleteRecordAction(this, runnerData);
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            // The base list is extended, so the expressions from ListActionData come first.
            var expressionModels = base.GetExpressionModels();
            expressionModels.Add(new ExpressionModel(ApiKey));
            expressionModels.Add(new ExpressionModel(ExternalRecordId));
            expressionModels.Add(new ExpressionModel(RecordId));
            return expressionModels;
        }
    }
}
