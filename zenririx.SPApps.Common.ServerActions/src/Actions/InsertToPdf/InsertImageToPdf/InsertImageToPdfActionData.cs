/*
 * JSON-bound settings for the insert-image action. Every value is a string because each one is an
 * expression, evaluated later and parsed by the action into InsertImageToPdfExpressionsResult.
 * GetExpressionModels exposes these values for evaluation after the base ones, and GetExecutor
 * pairs the settings with runner data to create the action.
 */
using System.Collections.Generic;


using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerActions.Extentions;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.InsertImageToPdf
{
    public class InsertImageToPdfActionData : BaseInsertImageToPdfActionData
    {
        private string _targetListUrl;
        private string _targetListUrlType;
        private string _targetListName;
        private string _imageSource;
        private string _base64;
        /// <summary>
        /// Kept as text; the action turns it into an int and falls back to 0 when it does not
        /// parse.
        /// </summary>
        private string _width;
        private string _height;
        private string _targetListItemId;
        public InsertImageToPdfActionData() : base()
        {
        }

        [JsonProperty("TargetListUrl")]
        public string TargetListUrl { get => _targetListUrl; set => _targetListUrl = value; }

        [JsonProperty("TargetListUrlType")]
        public string TargetListUrlType { get => _targetListUrlType; set => _targetListUrlType = value; }

        [JsonProperty("TargetListName")]
        public string TargetListName { get => _targetListName; set => _targetListName = value; }

        [JsonProperty("ImageSource")]
        public string ImageSource { get => _imageSource; set => _imageSource = value; }

        [JsonProperty("Base64")]
        public string Base64 { get => _base64; set => _base64 = value; }

        [JsonProperty("Width")]
        public string Width { get => _width; set => _width = value; }

        [JsonProperty("Height")]
        public string Height { get => _height; set => _height = value; }

        [JsonProperty("TargetListItemId")]
        public string TargetListItemId { get => _targetListItemId; set => _targetListItemId = value; }

        /// <summary>
        /// Appends nine models after the base list. ListItemId comes from the base class, not from
        /// this one.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var result = base.GetExpressionModels();
            result.Add(new ExpressionModel(this.TargetListUrl));
            result.Add(new ExpressionModel(this.TargetListUrlType));
            result.Add(new ExpressionModel(this.TargetListName));
            result.Add(new ExpressionModel(this.ListItemId));
            result.Add(new ExpressionModel(this.ImageSource));
            result.Add(new ExpressionModel(this.Base64));
            result.Add(new ExpressionModel(this.Width));
            result.Add(new ExpressionModel(this.Height));
            result.Add(new ExpressionModel(this.TargetListItemId));
            return result;
        }

        /// <summary>
        /// Each call creates a new InsertImageToPdfAction bound to this instance and the given
        /// runner data.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new InsertImageToPdfAction(this, runnerData);
        }
    }
}
