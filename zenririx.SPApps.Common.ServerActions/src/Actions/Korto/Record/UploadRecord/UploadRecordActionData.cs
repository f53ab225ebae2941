/*
 * Stores the configuration of an upload-record action, deserialised from JSON, and creates its
 * UploadRecordAction executor. The action fields are added to the base list expression models so
 * they are evaluated before execution. KortoTenantUrl is not added and is read by the executor as
 * a literal.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Record.UploadRecord
{
    public class UploadRecordActionData : ListActionData, IKortoActionData
    {
        /// <summary>
        /// Every JSON name matches its property name, so renaming a property changes the serialised
        /// key.
        /// </summary>
        [JsonProperty(nameof(ListItemId))]
        public string ListItemId { get; set; }

        [JsonProperty(nameof(KortoTenantUrl))]
        public string KortoTenantUrl { get; set; }

        [JsonProperty(nameof(ApiKey))]
        public string ApiKey { get; set; }

        [JsonProperty(nameof(ExternalRecordId))]
        public string ExternalRecordId { get; set; }

        [JsonProperty(nameof(Actor))]
        public string Actor { get; set; }

        [JsonProperty(nameof(CreatedBy))]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Passes this configuration object to the executor so it can read KortoTenantUrl.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new UploadRecordAction(this, runnerData);
        }

        /// <summary>
        /// Appends after the base models. The executor looks these results up by property name, so
        /// a field left out here is missing at execution time.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressionModels = base.GetExpressionModels();
            expressionModels.Add(new ExpressionModel(ListItemId));
            expressionModels.Add(new ExpressionModel(ApiKey));
            expressionModels.Add(new ExpressionModel(ExternalRecordId));
            expressionModels.Add(new ExpressionModel(Actor));
            expressionModels.Add(new ExpressionModel(CreatedBy));
            return expressionModels;
        }
    }
}
