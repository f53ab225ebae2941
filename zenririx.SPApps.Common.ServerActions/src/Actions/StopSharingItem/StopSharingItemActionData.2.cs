/*
 * Describes the stop-sharing action's configuration: the JSON-bound item id, the factory that
 * creates StopSharingItemAction for a run, and the expression list, which gains ItemId on top of
 * the base list so the action can read its evaluated value.
 */
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.StopSharingItem
{
    public class StopSharingItemActionData : ListActionData
    {
        [JsonProperty(InputData.ItemId)]
        public string ItemId { get; set; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new StopSharingItemAction(this, runnerData);
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressionModelList = base.GetExpressionModels();
            expressionModelList.Add(new ExpressionModel(ItemId));

            return expressionModelList;
        }
    }
}
