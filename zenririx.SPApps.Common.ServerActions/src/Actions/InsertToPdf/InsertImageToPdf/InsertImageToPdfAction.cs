/*
 * Places an image onto a PDF stored in a SharePoint list item. ExecuteListActionAsync turns the
 * evaluated expressions into a typed InsertImageToPdfExpressionsResult, loads the target list and
 * item, and hands them to ExecuteInsertImageAsync. The image comes either from a base64 string or
 * from the file of an item in a separate source list. In both cases System.Drawing decodes it into
 * a standalone Bitmap. The overrides GetExpressionResults, GetInsertDataAsync and
 * GetImageDataAsync each extend the base behaviour rather than replace it.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.Enums;
using zenririx.SPApps.Common.ServerActions.Extentions;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.InsertImageToPdf
{
    public class InsertImageToPdfAction : BaseInsertImageToPdfAction<InsertImageToPdfExpressionsResult>
    {
        private InsertImageToPdfActionData _actionData;
        public InsertImageToPdfAction(InsertImageToPdfActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            this.ActionData = actionData;
        }

        protected InsertImageToPdfActionData ActionData { get => _actionData; set => _actionData = value; }

        /// <summary>
        /// Steps run in order: dictionary model, typed results, target list, target item, insert.
        /// The target list URL is read straight from ActionData and is always resolved as a
        /// current-site URL, whatever TargetListUrlType holds.
        /// </summary>
        protected override async Task ExecuteListActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var evaluationResultModel = this.GetEvaluationResultModel(evaluationResults);

            var expressionsResult = this.GetExpressionResults(evaluationResultModel);
            var list = await ListActionDataManager.LoadListAsync(ActionData.TargetListUrl, ListUrlType.CURRENT_SITE_URL_TYPE.GetStringValue(), this.LoadListProps, false);
            var attachmentItem = await this.LoadItemFileAsync(list, expressionsResult.TargetListItemId);
            await ExecuteInsertImageAsync(attachmentItem, expressionsResult);

        }

        /// <summary>
        /// The base builds the shared insert data; only the size is layered on here, so a width or
        /// height of 0 passes through unchanged.
        /// </summary>
        protected override async Task<InserImageData> GetInsertDataAsync(InsertImageToPdfExpressionsResult expressionsResult)
        {
            var insertImageData = await base.GetInsertDataAsync(expressionsResult);
            insertImageData.Width = expressionsResult.Width;
            insertImageData.Height = expressionsResult.Height;
            return insertImageData;
        }

        protected override InsertImageToPdfExpressionsResult GetExpressionResults(Dictionary<string, ExpressionEvaluationResult> values)
        {
            var restults = base.GetExpressionResults(values);

            // Each lookup uses the dictionary indexer, so every key must be present in values or a
            // KeyNotFoundException is thrown. A null evaluation result becomes a null string.
            restults.ListItemId = values[Keys.EF_LIST_ITEM_ID_KEY].EvaluationResult?.ToString();

            restults.ImageSource = values[Keys.EF_IMAGE_SOURCE_KEY].EvaluationResult?.ToString();
            restults.Base64 = values[Keys.EF_BASE_64_KEY].EvaluationResult?.ToString();
            // Size defaults to 0 and is replaced only on a successful int.TryParse. For example
            // "120" gives 120, while "12.5", "abc" or null leave 0.
            restults.Width = 0;
            restults.Height = 0;
            {
                if (int.TryParse(values[Keys.EF_WIDTH_KEY].EvaluationResult?.ToString(), out int width))
                {
                    restults.Width = width;
                }
            }
            {
                if (int.TryParse(values[Keys.EF_HEIGHT_KEY].EvaluationResult?.ToString(), out int height))
                {
                    restults.Height = height;
                }
            }

            restults.TargetListItemId = ListActionDataManager.ParseItemId(values[Keys.EF_TARGET_LIST_ITEM_ID_KEY].EvaluationResult);

            return restults;
        }

        protected override async Task<ImageData> GetImageDataAsync(InsertImageToPdfExpressionsResult expressionResults)
        {

            // Only an exact match with the Base64 enum's string value takes the base64 path; any
            // other source value, including null, reads the image from a list item's file.
            if (expressionResults.ImageSource == ImageSource.Base64.GetStringValue())
            {
                return GetImageDataFromBase64(expressionResults.Base64);
            }

            // The image is read from the source list (ListUrl and ListUrlType), not from the
            // target list that receives the PDF.
            var list = await ListActionDataManager.LoadListAsync(ActionData.ListUrl, ActionData.ListUrlType, this.LoadListProps, false);
            var item = await this.LoadItemFileAsync(list, ListActionDataManager.ParseItemId(expressionResults.ListItemId));
            if (item.File != null)
            {
                // OpenBinaryStream only queues a request; its Value is filled once
                // ExecuteQueryRetryAsync runs the batch that also loads the file.
                var attachmentStream = item.File.OpenBinaryStream();
                this.ExecutionContext.AppPrincialContext.Load(item.File);
                await this.ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();
                using (var stream = attachmentStream.Value)
                {
                    // Rewinds the downloaded stream so Image.FromStream reads from the first byte.
                    stream.Position = 0;
                    Bitmap result;
                    using (var image = System.Drawing.Image.FromStream(stream))
                    {
                        // Copying into a new Bitmap keeps the image usable after both the source
                        // Image and the stream are disposed; GDI+ needs the stream to stay open
                        // for an Image created from it.
                        result = new Bitmap(image);
                    }

                    var name = item.File.Name.ToLower();
                    // The format is always reported as Png, whatever the source file type is.
                    return new ImageData()
                    {
                        Image = result,
                        ImageFormat = ImageFormat.Png
                    };
                }
            }

            // Reached when the loaded item has no File.
            throw new Exception("File not found");

        }

        /// <summary>
        /// A null, empty or whitespace string returns an ImageData whose Image is never set. Text
        /// before the first comma is dropped, so a data-URL input such as
        /// "data:image/png;base64,&lt;payload&gt;" keeps only the payload. Invalid base64 makes
        /// Convert.FromBase64String throw a FormatException.
        /// </summary>
        private ImageData GetImageDataFromBase64(string base64)
        {
            var imageData = new ImageData();
            //// converting Base64 string to System.Drawing.Image.
            if (!string.IsNullOrWhiteSpace(base64))
            {
                if (base64.Contains(","))
                {
                    base64 = base64.Substring(base64.IndexOf(",") + 1);
                }
                using (var stream = new MemoryStream(System.Convert.FromBase64String(base64)))
                {
                    using (var image = System.Drawing.Image.FromStream(stream))
                    {
                        imageData.Image = new Bitmap(image);
                    }
                }
            }

            return imageData;
        }
    }
}
