/*
 * Holds the rich-text setting of the action. It adds that setting to the evaluated expressions and
 * creates the matching executor.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.InsertRichTextToPdf
{
    public class InsertRichTextToPdfActionData : BaseInsertImageToPdfActionData
    {
        public const string PropertyNameText = "Text";

        [JsonProperty("Text")]
        public string Text { get; set; }

        public override List<ExpressionModel> GetExpressionModels()
        {
            var list = base.GetExpressionModels();

            // The Text expression is added to the base ones so that it is evaluated with them and
            // can later be read under PropertyNameText.
            list.Add(new ExpressionModel(Text));

            return list;
        }

        /// <summary>
        /// Each call returns a new executor bound to this data object.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new InsertRichTextToPdfAction(this, runnerData);
        }
    }
}
