/*
 * Adds the source folder path to the transfer settings for folder transfers, read from the JSON
 * key ListFolderPath. GetExpressionModels appends it after all inherited entries, so it comes
 * last.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon
{
    public class TransferFolderActionData : TransferActionData
    {
        /// <summary>
        /// A path relative to the source list's root folder, such as 'Test1/Test2';
        /// TransferFolderAction joins it onto the root URL.
        /// </summary>
        private string _ListFolderPath;

        public TransferFolderActionData()
        {
        }

        [JsonProperty("ListFolderPath")]
        public string ListFolderPath
        {
            get
            {
                return _ListFolderPath;
            }
            set
            {
                _ListFolderPath = value;
            }
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> expressionModels = base.GetExpressionModels();

            expressionModels.Add(new ExpressionModel(ListFolderPath));

            return expressionModels;
        }
    }
}
