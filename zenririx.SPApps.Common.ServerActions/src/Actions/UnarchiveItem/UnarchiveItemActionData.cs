/*
 * Adds a ShouldOverride expression to the transfer-file settings and builds an UnarchiveItemAction
 * to run them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.UnarchiveItem
{
    public class UnarchiveItemActionData : TransferFileActionData
    {
        /// <summary>
        /// Raw expression text, not a boolean. It is evaluated with the other expressions, and the
        /// action then turns the result into a bool.
        /// </summary>
        [JsonProperty("ShouldOverride")]
        public string ShouldOverride { get; set; }


        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new UnarchiveItemAction(this, runnerData);
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            // Appends ShouldOverride after the base models so its result is available to the
            // action with the others.
            var expressions = base.GetExpressionModels();

            expressions.Add(new ExpressionModel(ShouldOverride));
            return expressions;
        }
    }

}
