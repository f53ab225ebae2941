/*
 * Configuration of the QR code action as deserialized from JSON; it creates the executor and lists
 * the properties whose expressions are evaluated before the action runs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateQRCode
{
    public class GenerateQRCodeActionData : ListActionData
    {
        /// <summary>
        /// Each call creates a new GenerateQRCodeAction bound to this data and the given runner
        /// data.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new GenerateQRCodeAction(this, runnerData);
        }

        /// <summary>
        /// Extends the base expressions with the QR text, pixel size, target type, folder and file
        /// name, in that order; NameConflictBehavior is not added.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressionModels = base.GetExpressionModels();
            expressionModels.Add(new ExpressionModel(QRCode));
            expressionModels.Add(new ExpressionModel(PixelsPerModule));
            expressionModels.Add(new ExpressionModel(TargetType));
            expressionModels.Add(new ExpressionModel(TargetFolder));
            expressionModels.Add(new ExpressionModel(FileName));
            return expressionModels;
        }

        #region Json Properties
        /// <summary>
        /// QR Code
        /// </summary>
        [JsonProperty("QRCode")]
        public string QRCode { get; set; }

        /// <summary>
        /// Pixels Per Module
        /// </summary>
        [JsonProperty("PixelsPerModule")]
        public string PixelsPerModule { get; set; }

        /// <summary>
        /// TargetType
        /// </summary>
        [JsonProperty("TargetType")]
        public string TargetType { get; set; }

        /// <summary>
        /// 参照を生成するサブフォルダ
        /// </summary>
        [JsonProperty("TargetFolder")]
        public string TargetFolder { get; set; }

        /// <summary>
        /// 生成するファイル名
        /// </summary>
        [JsonProperty("FileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Stored as an int, unlike the other inputs, which are strings that can hold expressions.
        /// </summary>
        [JsonProperty("NameConflictBehavior")]
        public int NameConflictBehavior { get; set; }
        #endregion
    }
}
