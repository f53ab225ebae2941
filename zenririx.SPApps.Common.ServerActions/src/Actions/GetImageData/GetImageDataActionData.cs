/*
 * Configuration of the image data action: it adds an ItemId expression to the list inputs and
 * creates a GetImageDataAction to run it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetImageData
{
    public class GetImageDataActionData : ListActionData
    {
        #region JSON Properties
        [JsonProperty("ItemId")]
        public string ItemId { get; set; }
        #endregion

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new GetImageDataAction(this, runnerData);
        }

        /// <summary>
        /// ItemId is evaluated alongside the base list expressions, so it can hold an expression
        /// rather than a literal ID.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressionModels = base.GetExpressionModels();
            expressionModels.Add(new ExpressionModel(ItemId));
            return expressionModels;
        }
    }
}
