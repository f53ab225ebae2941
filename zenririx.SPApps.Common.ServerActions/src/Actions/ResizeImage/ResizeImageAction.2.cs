/*
 * Replaces an image in a list with a resized copy. The item's file name is loaded and its
 * extension checked, target width and height are worked out, and a resized version is requested
 * over HTTP from a tenant-relative file-processing URL. The returned image is optionally made
 * grayscale and uploaded to the list root folder under a temporary name. The original item is then
 * recycled or deleted, and the new item is renamed to the original file name. PrepareActionData
 * must run first, because it fills the actionModel field that every later step reads.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData;
using zenririx.SPApps.Common.CamlQuery;
using zenririx.SPApps.Common.ServerAPI.SPHelpers;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Data;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using zenririx.SPApps.Common.ServerUtilities.Urls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.ResizeImage
{
    public class ResizeImageAction : ListCommon.ListAction
    {
        protected ResizeImageActionData ActionData { get; set; }
        /// <summary>
        /// Image extensions the action accepts, matched case-insensitively against the item's file
        /// extension.
        /// </summary>
        string[] segmentationTypes = new[] { ".jpg", ".jpeg", ".png", ".bmp" };
        /// <summary>
        /// Overwritten by PrepareActionData at the start of each execution and read by the other
        /// methods afterwards.
        /// </summary>
        ResizeImageAction.ResizeImageActionModel actionModel;
        public ResizeImageAction(ResizeImageActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected override async Task ExecuteListActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            PrepareActionData(evaluationResults);

            List list = await ListActionDataManager.LoadListAsync(ActionData.ListUrl, ActionData.ListUrlType, LoadListProps);
            // The item to resize is found by the DocId evaluated from the action's expressions,
            // inside the list named by ActionData.ListUrl.
            var sp_li = list.GetItemById(actionModel.DocId);
            // Only the file leaf name is loaded, since the name and extension are all this method
            // needs from the item.
            ExecutionContext.AppPrincialContext.Load(sp_li, i => i[SPListStringConstants.SPFileLeafRefField]);
            await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();

            // Example: a leaf name "photo.JPG" gives fileNameWithoutExt "photo" and fileExt
            // ".JPG".
            string fileName = Path.GetFileName(sp_li[SPListStringConstants.SPFileLeafRefField].ToString());
            string fileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
            string fileExt = Path.GetExtension(fileName);
            // The comparison ignores case, so ".JPG" or ".Png" is accepted; any extension not in
            // the list is rejected.
            if (!segmentationTypes.Any(s => s.Equals(fileExt, StringComparison.OrdinalIgnoreCase)))
            {
                throw new Exception($"{CommonResourceStrings.ResizeImageExtensionException}{fileName}{CommonResourceStrings.ResizeImageExtension}");
            }

            // Width and height arrive as strings that may be pixel values or percentages, and come
            // back as pixel strings.
            var resize = await GetResizeParameter(sp_li);
            string width = resize.Item1;
            string height = resize.Item2;

            HttpResponseMessage imageResponse = await GetOriginalFile(sp_li[SPListStringConstants.SPFileLeafRefField].ToString(), width, height);

            if (imageResponse.IsSuccessStatusCode)
            {
                using (System.IO.Stream stream = await imageResponse.Content.ReadAsStreamAsync())
                {
                    stream.Position = 0;
                    // The upload name inserts a resource string before the extension, so it does
                    // not collide with the original file, which still exists at upload time.
                    FileCreationInformation fileInfo = new FileCreationInformation
                    {
                        Url = fileNameWithoutExt + CommonResourceStrings.ResizeImageOimagepng + fileExt,
                    };

                    using (MemoryStream memStream = new MemoryStream())
                    {
                        // With grayscale on, the image is decoded and re-encoded. The output
                        // format follows the response content type, not the file extension: PNG
                        // responses are size-optimised and saved as PNG, and anything else is
                        // saved as JPEG.
                        if (actionModel.ChangeGrayScale)
                        {
                            using (Bitmap orgImg = ImageHelper.MakeGrayscale((Image.FromStream(stream)) as Bitmap))
                            {
                                if (imageResponse.Content.Headers.ContentType.MediaType.Contains(CommonResourceStrings.ResizeImagePng))
                                {
                                    using (Bitmap optimizedImg = ImageHelper.OptimizePngSize(orgImg))
                                    {
                                        optimizedImg.Save(memStream, ImageFormat.Png);
                                        memStream.Position = 0;
                                    }
                                }
                                else
                                {
                                    orgImg.Save(memStream, ImageFormat.Jpeg);
                                    memStream.Position = 0;
                                }
                                fileInfo.ContentStream = memStream;
                            }
                        }
                        else
                        {
                            // Without grayscale, the resized bytes from the service are uploaded
                            // unchanged.
                            stream.CopyTo(memStream);
                            memStream.Position = 0;
                            fileInfo.ContentStream = memStream;
                        }

                        // The copy goes into the list's root folder, whatever folder the original
                        // item was in.
                        var uploadFile = list.RootFolder.Files.Add(fileInfo);

                        ExecutionContext.AppPrincialContext.Load(uploadFile);
                        await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();

                        // Keeping the original means sending it to the recycle bin, where it can
                        // be restored; otherwise DeleteObject removes it outright.
                        if (actionModel.RemainOriginalFile)
                        {
                            sp_li.Recycle();
                        }
                        else
                        {
                            sp_li.DeleteObject();
                        }
                        // The original must be gone before the rename below, because the new file
                        // takes over the original's leaf name.
                        await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();

                        // A failed rename is only logged as a warning, so the action still
                        // succeeds and the resized file keeps its temporary name.
                        try
                        {
                            ListItem uploadedItem = uploadFile.ListItemAllFields;
                            uploadedItem[SPListStringConstants.SPFileLeafRefField] = fileName;
                            uploadedItem.Update();
                            await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();
                        }
                        catch (Exception e)
                        {
                            WriteWarningToLogHistory(CommonResourceStrings.ResizeImageArchive, e.Message);
                        }
                    }
                }
            }
            else
            {
                // A failed request is expected to carry a JSON ServiceResponseBase body. Its
                // ErrorMessage is thrown if present; otherwise the raw body is appended to a
                // generic message.
                string jsonContent = await imageResponse.Content.ReadAsStringAsync();
                zenririx.Common.ServiceData.ServiceResponseBase response = Newtonsoft.Json.JsonConvert.DeserializeObject<zenririx.Common.ServiceData.ServiceResponseBase>(jsonContent);
                if ((!((response.Error == null))) && (!((response.Error.ErrorMessage == null))))
                {
                    throw new Exception(response.Error.ErrorMessage);
                }
                else
                {
                    throw new Exception(CommonResourceStrings.ResizeImageImageResize + jsonContent);
                }
            }
        }

        /// <summary>
        /// Evaluation results are keyed by name, so a missing key throws from the dictionary
        /// indexer. A null evaluation result becomes a null string, and the two flags go through
        /// GetBooleanFromExpression.
        /// </summary>
        void PrepareActionData(List<ExpressionEvaluationResult> evaluationResults)
        {
            Dictionary<string, ExpressionEvaluationResult> evaluationResultModel = GetEvaluationResultModel(evaluationResults);
            actionModel = new ResizeImageActionModel()
            {
                DocId = evaluationResultModel[CommonStringConstants.DocId].EvaluationResult?.ToString(),
                RemainOriginalFile = GetBooleanFromExpression(evaluationResultModel[CommonStringConstants.ResizeImageRemainOriginalFile].EvaluationResult?.ToString()),
                ResizeWidth = evaluationResultModel[CommonStringConstants.ResizeWidth].EvaluationResult?.ToString(),
                ResizeHeight = evaluationResultModel[CommonStringConstants.ResizeHeight].EvaluationResult?.ToString(),
                ChangeGrayScale = GetBooleanFromExpression(evaluationResultModel[CommonStringConstants.ResizeImageChangeGrayScale].EvaluationResult?.ToString())
            };
        }

        async Task<HttpResponseMessage> GetOriginalFile(string fileName, string width, string height)
        {
            // The tenant root is combined with a path concatenated from the file-processing
            // constants, the leaf name and both sizes, inserted as given.
            string requestURL = UrlUtility.CombineUrl(UrlsHelper.GetTenantUrl(ExecutionContext.WebUrl), CommonStringConstants.FileProcessingRootUrl + fileName + CommonStringConstants.FileProcessingWidth + width + CommonStringConstants.FileProcessingHeight + height + CommonStringConstants.FileProcessingMode);
            Uri uri = new Uri(requestURL);
            return await GetHttpResponse(uri);
        }

        /// <summary>
        /// An empty width or height is replaced by the UnsetValueOfProperty constant. The original
        /// file is downloaded only when at least one value contains the percentage marker, because
        /// its pixel size is needed to convert that value.
        /// </summary>
        async Task<(string, string)> GetResizeParameter(ListItem item)
        {
            string _width = IsPropertySet(actionModel.ResizeWidth) ? actionModel.ResizeWidth : CommonStringConstants.UnsetValueOfProperty;
            string _height = IsPropertySet(actionModel.ResizeHeight)? actionModel.ResizeHeight : CommonStringConstants.UnsetValueOfProperty;
            bool resizeWidthPercentage = _width.Contains(CommonStringConstants.SPResultPrecentage), resizeHeightPercentage = _height.Contains(CommonStringConstants.SPResultPrecentage);
            if (resizeWidthPercentage || resizeHeightPercentage)
            {
                Microsoft.SharePoint.Client.File file = item.File;
                ExecutionContext.AppPrincialContext.Load(file);
                await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();
                // OpenBinaryStream needs its own ExecuteQuery before streamResult.Value is
                // available.
                ClientResult<System.IO.Stream> streamResult = file.OpenBinaryStream();
                await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();

                System.Drawing.Image image = System.Drawing.Image.FromStream(streamResult.Value);
                if (resizeWidthPercentage)
                {
                    // Example: "50%" on an image 1200 pixels wide gives 1200 * 50 / 100 = 600.
                    // Integer division truncates, so 33% of 1001 gives 330. A non-integer such as
                    // "12.5%" makes int.Parse throw.
                    int pVal = int.Parse(_width.Replace(CommonStringConstants.SPResultPrecentage, string.Empty));
                    int tmp = image.Width * pVal / 100;
                    _width = tmp.ToString();
                }
                if (resizeHeightPercentage)
                {
                    int pVal = int.Parse(_height.Replace(CommonStringConstants.SPResultPrecentage, string.Empty));
                    int tmp = image.Height * pVal / 100;
                    _height = tmp.ToString();
                }
            }

            return (_width, _height);
        }

        /// <summary>
        /// Sends a GET through a SharePoint API client built for the current web and client
        /// context. The client is disposed here, but the response is returned for the caller to
        /// read.
        /// </summary>
        async Task<HttpResponseMessage> GetHttpResponse(Uri uri)
        {
            using (var requestMessage = new HttpRequestMessage())
            {
                requestMessage.RequestUri = uri;
                requestMessage.Method = HttpMethod.Get;
                using (var _restApiClient = zenririx.Common.SPAccessProvider.Http.SPHttpClientProvider.CreateSharePointAPIRequestClient(requestMessage, ExecutionContext.WebUrl, ExecutionContext.ClientContext))
                {
                    return await _restApiClient.SendAsync(requestMessage);
                }
            }
        }

        /// <summary>
        /// Per-execution values evaluated from the action's expressions. The sizes stay strings so
        /// that they can carry a percentage marker.
        /// </summary>
        class ResizeImageActionModel
        {
            public string DocId { get; set; }
            public bool RemainOriginalFile { get; set; }
            public string ResizeWidth { get; set; }
            public string ResizeHeight { get; set; }
            public bool ChangeGrayScale { get; set; }
        }
    }
}
