/*
 * Configuration for the image-data action: it holds the item ID expression next to the base list
 * settings and creates the GetImageDataAction executor.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetImageData
{
    using Actions.ListCommon;
    public class GetImageDataActionData : ListActionData
    {
        public GetImageDataActionData() : base() { }

        [JsonProperty(nameof(ItemId))]
        public string ItemId { get; set; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new GetImageDataAction(this, runnerData);
        }

        /// <summary>
        /// Adds the ItemId expression after the base list expressions so it is evaluated before the
        /// action runs.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var result = base.GetExpressionModels();
            result.Add(new ExpressionModel(ItemId));
            return result;
        }
    }
}
