/*
 * Renders an evaluated rich-text (HTML) expression into a bitmap for the shared
 * insert-image-into-PDF flow. ExecuteSpecificListActionAsync keys the evaluation results, builds
 * the typed result through GetExpressionResults, loads the file of the item the expressions point
 * to, and passes both to ExecuteInsertImageAsync. GetImageDataAsync is the override that turns the
 * stored text into the picture.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.InsertRichTextToPdf
{
    public class InsertRichTextToPdfAction : BaseInsertImageToPdfAction<InsertRichTextToPdfExpressionsResult>
    {
        public InsertRichTextToPdfAction(InsertRichTextToPdfActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected InsertRichTextToPdfActionData ActionData { get; set; }

        protected override async Task ExecuteSpecificListActionAsync(List sourceList, ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var actionResultModel = this.GetEvaluationResultModel(evaluationResults);
            var expressionResults = GetExpressionResults(actionResultModel);
            var spoItem = await LoadItemFileAsync(sourceList, expressionResults.ListItemId);
            await ExecuteInsertImageAsync(spoItem, expressionResults);
        }

        protected override InsertRichTextToPdfExpressionsResult GetExpressionResults(Dictionary<string, ExpressionEvaluationResult> values)
        {
            var results = base.GetExpressionResults(values);
            // The dictionary indexer throws KeyNotFoundException if the source item id expression
            // was not evaluated, so GetExpressionModels must keep supplying it.
            var sourceItemValue = values[ListActionDataManager.PropertyNameSourceItemIdValue].EvaluationResult;            
            results.ListItemId = ListActionDataManager.ParseItemId(sourceItemValue);

            // A null evaluation result leaves the text null, and it is stored as null without the
            // regex step.
            var textValue = values[InsertRichTextToPdfActionData.PropertyNameText].EvaluationResult?.ToString();
            if (!string.IsNullOrEmpty(textValue))
            {
                // Strips every CRLF, lone CR and lone LF. For example, "<p>a</p>\r\n<p>b</p>"
                // becomes "<p>a</p><p>b</p>". IgnoreCase has no effect on these characters.
                textValue = Regex.Replace(textValue, "(\r?\n)|(\r|\n)", string.Empty, RegexOptions.IgnoreCase);
            }
            results.Text = textValue;

           
            return results;
        }

        protected override Task<ImageData> GetImageDataAsync(InsertRichTextToPdfExpressionsResult expressionResults)
        {
            ImageData imageData = new ImageData();
            var html = expressionResults.Text;

            // The graphics object from the desktop handle is used only to measure the HTML, and
            // the using block disposes it afterwards.
            using (var g = Graphics.FromHwnd(IntPtr.Zero))
            {
                var size = TheArtOfDev.HtmlRenderer.WinForms.HtmlRender.Measure(g, html);
                // When the HTML measures to zero width or height, no bitmap is made and Image is
                // left unset.
                if (size.Width > 0 && size.Height > 0)
                {
                    var image = TheArtOfDev.HtmlRenderer.WinForms.HtmlRender.RenderToImageGdiPlus(html);
                    imageData.Image = (Bitmap)image;
                }
            }
            return Task.FromResult(imageData);
        }
    }
}
