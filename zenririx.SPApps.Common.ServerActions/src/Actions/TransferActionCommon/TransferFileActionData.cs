/*
 * Adds the source list item id to the transfer settings for file transfers, read from the JSON key
 * ListItemId. GetExpressionModels appends it after all inherited entries, so it comes last in the
 * list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon
{
    public class TransferFileActionData : TransferActionData
    {
        /// <summary>
        /// Kept as a string; TransferFileAction parses its evaluated value into an int item id.
        /// </summary>
        private string _ListItemId;

        public TransferFileActionData()
        {
        }

        [JsonProperty("ListItemId")]
        public string ListItemId
        {
            get
            {
                return _ListItemId;
            }
            set
            {
                _ListItemId = value;
            }
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> expressionModels = base.GetExpressionModels();

            expressionModels.Add(new ExpressionModel(ListItemId));

            return expressionModels;
        }
    }
}
