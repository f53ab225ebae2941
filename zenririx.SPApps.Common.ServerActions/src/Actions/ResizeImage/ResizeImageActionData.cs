/*
 * Holds the settings of an image-resize step of a list action, read from JSON as strings, and
 * turns them into the expression models and the executor that the actions runner uses. Every
 * setting is kept as a string, including the numeric width and height and the recycle-bin and gray
 * settings. Each one is wrapped in an ExpressionModel, and ResizeImageAction receives this same
 * instance when it runs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.ResizeImage
{
    public class ResizeImageActionData : ListActionData
    {
        #region Fields

        private string _itemId;
        private string _moveImageToRecycleBin;
        private string _width;
        private string _height;
        private string _makeGray;

        #endregion

        #region Constructors

        public ResizeImageActionData()
        {

        }

        #endregion

        #region Properties

        [JsonProperty("ItemId")]
        public string ItemId
        {
            get { return _itemId; }
            set { _itemId = value; }
        }

        [JsonProperty("MoveImageToRecycleBin")]
        public string MoveImageToRecycleBin
        {
            get { return _moveImageToRecycleBin; }
            set { _moveImageToRecycleBin = value; }
        }

        [JsonProperty("Width")]
        public string Width
        {
            get { return _width; }
            set { _width = value; }
        }

        [JsonProperty("Height")]
        public string Height
        {
            get { return _height; }
            set { _height = value; }
        }

        [JsonProperty("MakeGray")]
        public string MakeGray
        {
            get { return _makeGray; }
            set { _makeGray = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Hands this instance and the runner data to a new ResizeImageAction, so the action reads
        /// the same property values that were deserialised here.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new ResizeImageAction(this, runnerData);
        }

        /// <summary>
        /// Starts from the base list models and appends one model per setting in a fixed order:
        /// item id, recycle-bin setting, width, height, gray setting. A null setting is still
        /// passed to an ExpressionModel and added.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressionModels = base.GetExpressionModels();

            expressionModels.Add(new ExpressionModel(ItemId));
            expressionModels.Add(new ExpressionModel(MoveImageToRecycleBin));
            expressionModels.Add(new ExpressionModel(Width));
            expressionModels.Add(new ExpressionModel(Height));
            expressionModels.Add(new ExpressionModel(MakeGray));

            return expressionModels;
        }

        #endregion
    }
}
