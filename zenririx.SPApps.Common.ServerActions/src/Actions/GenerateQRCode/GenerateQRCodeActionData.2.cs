/*
 * Configuration for the QR code action: it holds the serialized settings, creates the executor and
 * lists the expressions to evaluate before the action runs. Each property is stored in JSON under
 * its own property name.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateQRCode
{
    using Actions.ListCommon;

    public class GenerateQRCodeActionData : ListActionData
    {
        public GenerateQRCodeActionData() : base() { }

        [JsonProperty(nameof(QRCode))]
        public string QRCode { get; set; }

        [JsonProperty(nameof(PixelsPerModule))]
        public string PixelsPerModule { get; set; }

        [JsonProperty(nameof(TargetType))]
        public string TargetType { get; set; }

        [JsonProperty(nameof(TargetFolder))]
        public string TargetFolder { get; set; }

        [JsonProperty(nameof(FileName))]
        public string FileName { get; set; }

        [JsonProperty(nameof(NameConflictBehavior))]
        public int NameConflictBehavior { get; set; }

        /// <summary>
        /// Creates a new GenerateQRCodeAction bound to this configuration and the given runner
        /// data.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new GenerateQRCodeAction(this, runnerData);
        }

        /// <summary>
        /// Appends five expressions after the base ones, in the order QR text, module size, target
        /// type, target folder, file name; the action reads their results by RequiredFields keys.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var result = base.GetExpressionModels();

            result.Add(new ExpressionModel(QRCode));
            result.Add(new ExpressionModel(PixelsPerModule));
            result.Add(new ExpressionModel(TargetType));
            result.Add(new ExpressionModel(TargetFolder));
            result.Add(new ExpressionModel(FileName));

            return result;
        }
    }
}
