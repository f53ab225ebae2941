/*
 * Holds the stored settings of the tag definition action, bound by Newtonsoft.Json to the names in
 * the JsonProperty attributes. It builds the matching executor with itself as data and lists the
 * expressions evaluated before that executor runs.
 */
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;
using zenririx.SPApps.Common.CamlQuery;
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Tag.CreateFieldTagDefinition
{
    public class CreateFieldTagDefinitionActionData : ListActionData, IKortoActionData
    {
        [JsonProperty("KortoTenantUrl")]
        public string KortoTenantUrl { get; set; }

        [JsonProperty("ApiKey")]
        public string ApiKey { get; set; }

        [JsonProperty("TagName")]
        public string TagName { get; set; }

        [JsonProperty("TagValueType")]
        public string TagValueType { get; set; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            // The executor keeps this instance as its ActionData and reads KortoTenantUrl from it.
            return new CreateFieldTagDefinitionAction(this, runnerData);
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> results = base.GetExpressionModels();

            // Adds the three settings the action reads back by name; KortoTenantUrl is not added
            // and is used unevaluated.
            results.Add(new ExpressionModel(ApiKey));
            results.Add(new ExpressionModel(TagName));
            results.Add(new ExpressionModel(TagValueType));

            return results;
        }
    }
}
