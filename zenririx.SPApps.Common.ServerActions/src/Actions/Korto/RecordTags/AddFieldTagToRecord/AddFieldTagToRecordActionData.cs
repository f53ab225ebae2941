/*
 * Holds the stored settings of the add-field-tag action, bound by Newtonsoft.Json to the names in
 * the JsonProperty attributes. It builds the matching executor with itself as data and lists the
 * expressions evaluated before that executor runs.
 */
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;
using zenririx.SPApps.Common.CamlQuery;
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.RecordTags.AddFieldTagToRecord
{
    public class AddFieldTagToRecordActionData : ListActionData, IKortoActionData
    {
        [JsonProperty("KortoTenantUrl")]
        public string KortoTenantUrl { get; set; }

        [JsonProperty("ApiKey")]
        public string ApiKey { get; set; }

        [JsonProperty("ExternalRecordId")]
        public string ExternalRecordId { get;set; }

        [JsonProperty("RecordId")]
        public string RecordId { get; set; }

        [JsonProperty("TagName")]
        public string TagName { get; set; }

        [JsonProperty("TagValue")]
        public string TagValue { get; set; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            // The executor keeps this instance as its ActionData and reads KortoTenantUrl from it.
            return new AddFieldTagToRecordAction(this, runnerData);
        }

        /// <summary>
        /// Appends to the base list the same five settings the action later looks up by name;
        /// KortoTenantUrl is left out, so it is used as stored rather than evaluated.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> results = base.GetExpressionModels();

            results.Add(new ExpressionModel(ApiKey));
            results.Add(new ExpressionModel(ExternalRecordId));
            results.Add(new ExpressionModel(RecordId));
            results.Add(new ExpressionModel(TagName));
            results.Add(new ExpressionModel(TagValue));

            return results;
        }
    }
}
