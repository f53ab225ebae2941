/*
 * Describes the configuration of the stop-sharing action. It extends the list action settings with
 * an ItemId and creates StopSharingItemAction as its executor. It also adds ItemId to the
 * expressions inherited from the base, so it is evaluated along with them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.StopSharingItem
{
    public class StopSharingItemActionData : ListActionData
    {
        [JsonProperty("ItemId")] public string ItemId { get; set; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new StopSharingItemAction(this, runnerData);
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressionData = base.GetExpressionModels();
            expressionData.Add(new ExpressionModel(ItemId));
            return expressionData;
        }
    }
}
