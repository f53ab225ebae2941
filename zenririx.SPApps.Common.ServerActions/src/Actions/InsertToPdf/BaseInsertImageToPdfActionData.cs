/*
 * Expression-valued placement settings, all strings, for image-to-PDF actions: the list item id,
 * target page, page number, horizontal and vertical alignment and offsets.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf
{
    public class BaseInsertImageToPdfActionData : ListActionData
    {
        [JsonProperty("ListItemId")]
        public string ListItemId { get; set; }

        [JsonProperty("TargetPage")]
        public string TargetPage { get; set; }

        [JsonProperty("PageNumber")]
        public string PageNumber { get; set; }

        [JsonProperty("HorizontalAlign")]
        public string HorizontalAlign { get; set; }

        [JsonProperty("VerticalAlign")]
        public string VerticalAlign { get; set; }

        [JsonProperty("HorizontalOffset")]
        public string HorizontalOffset { get; set; }

        [JsonProperty("VerticalOffset")]
        public string VerticalOffset { get; set; }

        /// <summary>
        /// Appends the seven placement values, in declaration order, after the list-level models
        /// from the base class; each property is wrapped even when it is null.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> expressionModels = base.GetExpressionModels();

            expressionModels.Add(new ExpressionModel(ListItemId));
            expressionModels.Add(new ExpressionModel(TargetPage));
            expressionModels.Add(new ExpressionModel(PageNumber));
            expressionModels.Add(new ExpressionModel(HorizontalAlign));
            expressionModels.Add(new ExpressionModel(VerticalAlign));
            expressionModels.Add(new ExpressionModel(HorizontalOffset));
            expressionModels.Add(new ExpressionModel(VerticalOffset));

            return expressionModels;
        }

    }
}
