/*
 * Holds the serialized settings of a get-items action and creates the GetItemsAction that runs
 * them. The CAMLQuery value is read from JSON under that key. GetExpressionModels adds the query
 * as one more expression after the base list models, so it is evaluated alongside them.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetItems
{
    public class GetItemsActionData : ListActionData
    {
        public GetItemsActionData()
        {
        }

        [JsonProperty("CAMLQuery")]
        public string CAMLQuery { get; set; }
        #region Public Methods

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new GetItemsAction(this, runnerData);
        }
        public override List<ExpressionModel> GetExpressionModels()
        {
            var result = base.GetExpressionModels();
            result.Add(new ExpressionModel(CAMLQuery));
            return result;
        }
        #endregion Public Methods
    }
}
