/*
 * Describes the settings of a transfer action, on top of the list settings inherited from
 * ListActionData: the target list URL, URL type, list name, folder and a numeric name-conflict
 * setting, each read from a JSON key of the same name. GetExpressionModels collects these settings
 * as ExpressionModel entries after the base class's entries. The file and folder data classes then
 * extend that list with their own source field.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon
{
    public class TransferActionData : ListActionData
    {
        private string _TargetListUrl;
        private string _TargetListUrlType;
        private string _TargetListName;
        private string _TargetFolder;
        /// <summary>
        /// Defaults to 0 when the JSON omits the key, because an int field cannot stay unset.
        /// </summary>
        private int _NameConflictBehavior;

        public TransferActionData()
        {

        }

        [JsonProperty("TargetListUrl")]
        public string TargetListUrl
        {
            get
            {
                return _TargetListUrl;
            }
            set
            {
                _TargetListUrl = value;
            }
        }

        [JsonProperty("TargetListUrlType")]
        public string TargetListUrlType
        {
            get
            {
                return _TargetListUrlType;
            }
            set
            {
                _TargetListUrlType = value;
            }
        }

        [JsonProperty("TargetListName")]
        public string TargetListName
        {
            get
            {
                return _TargetListName;
            }
            set
            {
                _TargetListName = value;
            }
        }

        [JsonProperty("TargetFolder")]
        public string TargetFolder
        {
            get
            {
                return _TargetFolder;
            }
            set
            {
                _TargetFolder = value;
            }
        }

        [JsonProperty("NameConflictBehavior")]
        public int NameConflictBehavior
        {
            get
            {
                return _NameConflictBehavior;
            }
            set
            {
                _NameConflictBehavior = value;
            }
        }

        /// <summary>
        /// Builds on the base list rather than replacing it, so the inherited entries come first
        /// and these five follow in a fixed order.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> expressionModels = base.GetExpressionModels();

            expressionModels.Add(new ExpressionModel(TargetListUrl));
            expressionModels.Add(new ExpressionModel(TargetListUrlType));
            expressionModels.Add(new ExpressionModel(TargetListName));
            expressionModels.Add(new ExpressionModel(TargetFolder));
            // The int is turned into text because every ExpressionModel here is built from a
            // string, so a value of 2 becomes "2".
            expressionModels.Add(new ExpressionModel(NameConflictBehavior.ToString()));

            return expressionModels;
        }
    }
}
