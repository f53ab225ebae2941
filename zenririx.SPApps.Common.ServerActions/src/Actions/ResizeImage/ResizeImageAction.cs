/*
 * Resizes an image stored in a SharePoint document library through a tenant web API, then replaces
 * the original file with the result. ExecuteListActionAsync drives the whole flow: it evaluates
 * the action's parameter expressions into a plain parameter object, checks the library and the
 * file extension, turns percentage sizes into pixels using the current image, and sends a GET
 * request for the resized bytes. The returned image is optionally made grayscale and uploaded
 * beside the original under a temporary "_sm" name. The original is then recycled or deleted, the
 * new file is renamed to the original name, and its id and URLs become the action output.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using zenririx.Common.ServiceData;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using zenririx.SPApps.Common.ServerUtilities.StringCommon;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerUtilities.Urls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using zenririx.Common.SPAccessProvider.Http;

namespace zenririx.SPApps.Common.ServerActions.Actions.ResizeImage
{
    public class ResizeImageAction : ListAction
    {
        #region Fields

        /// <summary>
        /// Stays null until EvaluateParameterValues runs at the start of ExecuteListActionAsync;
        /// every other method that reads it depends on that call having happened first.
        /// </summary>
        private ResizeImagePlainParameters _plainParameters = null;

        private ResizeImageActionData _actionData;

        /// <summary>
        /// Extensions accepted for resizing, matched against the result of Path.GetExtension.
        /// </summary>
        private string[] _imageFileTypes = _StringConstants.TYPICAL_IMAGE_FILE_TYPES;

        #endregion

        #region Constructors

        /// <summary>
        /// Keeps the typed action data next to the base class copy, so resize-specific settings
        /// such as ListUrlType can be read without a cast.
        /// </summary>
        public ResizeImageAction(ResizeImageActionData actionData, ExecuteActionsRunnerData runnerData)
            : base(actionData, runnerData)
        {
            this.ActionData = actionData;
        }

        #endregion

        #region Properties

        protected ResizeImageActionData ActionData
        {
            get { return this._actionData; }
            set { this._actionData = value; }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Client-context queries run in a fixed order: load the item, upload the resized file,
        /// remove the original, rename the new file, then reload it for the output.
        /// </summary>
        protected override async Task ExecuteListActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            this.EvaluateParameterValues(evaluationResults);

            var listUrl = this._plainParameters.ListUrl;
            if (string.IsNullOrEmpty(listUrl))
                throw new Exception(_StringConstants.ACTION_TYPE_LIST_URL_PARAMETER_IS_MANDATORY);

            // Runs before the list is loaded, so a dynamic URL that points outside the current
            // site fails without any request to that list.
            this.FailIfListUrlIsNotAllowed(listUrl);

            var list = await this.ListActionDataManager.LoadListAsync(listUrl, _StringConstants.ACTION_TYPE_LIST_IS_NOT_FOUND, this.LoadListProps, false);

            // Only document libraries hold files that can be opened, uploaded and recycled, so any
            // other list type is rejected here.
            if (list.BaseType != BaseType.DocumentLibrary)
                throw new Exception(_StringConstants.ACTION_TYPE_LIST_IS_NOT_LIBRARY.Replace(_StringConstants.LIST_URL_PLACEHOLDER, listUrl));

            var itemToResize = list.GetItemById(this._plainParameters.ItemId);

            // Only the item's URL field and its folder field are loaded, because they are all this
            // method later reads from the original item.
            this.ExecutionContext.AppPrincialContext.Load(itemToResize, i => i[_StringConstants.LIST_ITEM_URL_FIELD], i => i[_StringConstants.FILE_DIR_REF_FIELD]);
            await this.ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();

            // Example: a URL ending in "/photo.JPG" gives fileName "photo.JPG", baseName "photo"
            // and extension ".JPG", so the upload is named "photo_sm.JPG".
            string fileName = Path.GetFileName(itemToResize[_StringConstants.LIST_ITEM_URL_FIELD].ToString());
            string baseName = Path.GetFileNameWithoutExtension(fileName);

            string fileExtension = Path.GetExtension(fileName);

            // The comparison ignores case, so ".JPG" or ".Png" is accepted; any extension not in
            // the list is rejected.
            if (!this._imageFileTypes.Any(t => string.Equals(t, fileExtension, StringComparison.OrdinalIgnoreCase)))
                throw new Exception(_StringConstants.ACTION_TYPE_FILE_NOT_IMAGE.Replace(_StringConstants.LIST_URL_PLACEHOLDER, fileName));

            // Calculate new width and height
            (string width, string height) = await this.CalculateAdjustedResizeValues(itemToResize);

            // Execute resize action 
            var response = await this.ResizeImageHttp(itemToResize[_StringConstants.LIST_ITEM_URL_FIELD].ToString(), width, height);

            // A failed status skips the upload entirely, so the original file is left untouched
            // and the error branch below throws.
            if (response.IsSuccessStatusCode)
            {
                using (var resizedImageStream = await response.Content.ReadAsStreamAsync())
                {
                    resizedImageStream.Position = 0; // Reset stream position

                    var resizedImageFile = new FileCreationInformation
                    {
                        Url = $"{baseName}_sm{fileExtension}"
                    };

                    // The memory stream's using block spans the upload call, so the stream
                    // assigned to ContentStream is still open when the file is sent.
                    using (var resizedImageMemoryStream = new MemoryStream())
                    {
                        // Grayscale conversion needs the decoded bitmap; without it the response
                        // bytes are copied as they are.
                        if (this._plainParameters.ConvertToGrayscale)
                        {
                            var image = Image.FromStream(resizedImageStream) as Bitmap;

                            using (var grayscaleImage = ImageHelper.MakeGrayscale(image))
                            {
                                // Save the PNG or JPG
                                if (response.Content.Headers.ContentType.MediaType.Contains(_StringConstants.PNG_IMAGE_CONTENT_TYPE))
                                {
                                    using (var resizedGrayscaleImageMemoryStream = ImageHelper.OptimizePngSize(grayscaleImage))
                                    {
                                        resizedGrayscaleImageMemoryStream.Save(resizedImageMemoryStream, ImageFormat.Png);

                                        // Reset memory stream position
                                        resizedImageMemoryStream.Position = 0;
                                    }
                                }
                                else
                                {
                                    grayscaleImage.Save(resizedImageMemoryStream, ImageFormat.Jpeg);
                                    // Reset memory stream position
                                    resizedImageMemoryStream.Position = 0;
                                }
                                    
                                resizedImageFile.ContentStream = resizedImageMemoryStream;
                            }
                        }
                        else
                        {
                            resizedImageStream.CopyTo(resizedImageMemoryStream);

                            // Reset memory stream position
                            resizedImageMemoryStream.Position = 0;

                            resizedImageFile.ContentStream = resizedImageMemoryStream;
                        }
                        
                        // The destination is the original item's own folder, so the resized file
                        // is created next to the image it replaces.
                        var destinationFolder = this.ExecutionContext.AppPrincialContext.Web.GetFolderByServerRelativePath(ResourcePath.FromDecodedUrl(itemToResize[_StringConstants.FILE_DIR_REF_FIELD].ToString()));

                        var resizedImageFileCreated = destinationFolder.Files.Add(resizedImageFile);

                        this.ExecutionContext.AppPrincialContext.Load(resizedImageFileCreated);
                        // The upload is committed before the original is removed, so a failed
                        // upload still leaves the original in place.
                        await this.ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();

                        // Remove the original item from the list
                        if (this._plainParameters.MoveToRecycleBin)
                            itemToResize.Recycle();
                        else
                            itemToResize.DeleteObject();

                        // The original must be gone before the rename below, because the new file
                        // takes its name in the same folder.
                        await this.ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();

                        // Update the new item field value with the initial file name
                        var resizedListItem = resizedImageFileCreated.ListItemAllFields;
                        // A failed rename does not fail the action: a warning is logged and the
                        // file keeps its "_sm" name.
                        try
                        {
                            resizedListItem[_StringConstants.FILE_NAME_FIELD] = fileName;
                            resizedListItem.Update();

                            await this.ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();
                        }
                        catch (Exception ex)
                        {
                            this.WriteWarningToLogHistory(_StringConstants.ACTION_TYPE_COULD_NOT_UPDATE_SM_LIST_ITEM, ex.Message);
                        }

                        // Id and URL are reloaded after the rename attempt because WriteOutput
                        // reads both from this item.
                        this.ExecutionContext.AppPrincialContext.Load(resizedListItem, i => i.Id, i => i[_StringConstants.LIST_ITEM_URL_FIELD]);

                        await this.ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();

                        this.WriteOutput(list, resizedListItem);
                    }
                }
            }
            else
            {
                // Return the error
                var responseString = await response.Content.ReadAsStringAsync();
                // The error body is read as a service response so the service's own message can be
                // surfaced; without one, the raw body is appended to a generic message.
                var responseObject = JsonConvert.DeserializeObject<ServiceResponseBase>(responseString);

                if (responseObject.Error != null && responseObject.Error.ErrorMessage != null)
                    throw new Exception(responseObject.Error.ErrorMessage);
                else
                    throw new Exception(_StringConstants.ACTION_TYPE_RESIZE_ERROR + responseString);
            }
        }

        /// <summary>
        /// Each value is looked up by the matching ResizeImageActionData property name; a null
        /// evaluation result becomes a null string, and the two flags go through
        /// GetBooleanFromExpression.
        /// </summary>
        private void EvaluateParameterValues(List<ExpressionEvaluationResult> evaluationResults)
        {
            var evaluationResultsModel = GetEvaluationResultModel(evaluationResults);

            this._plainParameters = new ResizeImagePlainParameters()
            {
                ListUrl = ListActionDataManager.DecodeListUrl(evaluationResultsModel[nameof(ResizeImageActionData.ListUrl)].EvaluationResult?.ToString()),
                ItemId = evaluationResultsModel[nameof(ResizeImageActionData.ItemId)].EvaluationResult?.ToString(),
                MoveToRecycleBin = GetBooleanFromExpression(evaluationResultsModel[nameof(ResizeImageActionData.MoveImageToRecycleBin)].EvaluationResult?.ToString()),
                Width = evaluationResultsModel[nameof(ResizeImageActionData.Width)].EvaluationResult?.ToString(),
                Height = evaluationResultsModel[nameof(ResizeImageActionData.Height)].EvaluationResult?.ToString(),
                ConvertToGrayscale = GetBooleanFromExpression(evaluationResultsModel[nameof(ResizeImageActionData.MakeGray)].EvaluationResult?.ToString())
            };
        }

        /// <summary>
        /// The current-site check applies only when ListUrlType parses to DYNAMIC; a missing or
        /// unknown value falls back to NONE, and then no check is made.
        /// </summary>
        private void FailIfListUrlIsNotAllowed(string listUrl)
        {
            if (StringEnum.Parse<ListUrlType>(this.ActionData.ListUrlType, ListUrlType.NONE) == ListUrlType.DYNAMIC && !ListActionDataManager.IsListUrlFromCurrentSite(listUrl, this.ExecutionContext.WebUrl))
                throw new Exception(_StringConstants.ACTION_TYPE_LIST_URL_IS_NOT_FROM_CURRENT_SITE);
        }

        /// <summary>
        /// Builds the three URL forms of the new item from its URL field. Example: with list root
        /// "/sites/a/Docs" and item URL "/sites/a/Docs/img/photo.png", the relative URL is
        /// "img/photo.png", and the external URL is the web's host joined with the full item URL.
        /// </summary>
        private void WriteOutput(List list, ListItem item)
        {
            var externalItemUrl = UrlUtility.CombineUrl(
                UrlUtility.GetHostUrl(this.ExecutionContext.WebUrl),
                item[_StringConstants.LIST_ITEM_URL_FIELD].ToString());

            var absoluteItemUrl = item[_StringConstants.LIST_ITEM_URL_FIELD].ToString();

            var listFolderPath = list.RootFolder.ServerRelativeUrl;

            // Make the item path relative to the list root folder, without a leading forward slash (/)
            var relativeItemUrl = string.Empty;
            // When the item URL does not start with the list root path, the relative URL stays
            // empty.
            if (absoluteItemUrl.StartsWith(listFolderPath, StringComparison.OrdinalIgnoreCase))
            {
                relativeItemUrl = absoluteItemUrl.Substring(listFolderPath.Length).TrimStart('/');
            }

            var output = new ResizeImageOutput
            {
                ItemId = item.Id,
                ExternalItemUrl = externalItemUrl,
                AbsoluteItemUrl = absoluteItemUrl,
                RelativeItemUrl = relativeItemUrl
            };

            // Set output
            this.SetOutput(output);
        }

        /// <summary>
        /// The item URL is escaped so its slashes and spaces travel as a single query value; width
        /// and height are inserted as given.
        /// </summary>
        private async Task<HttpResponseMessage> ResizeImageHttp(string itemUrl, string width, string height)
        {
            var requestUri = new Uri(UrlUtility.CombineUrl(UrlsHelper.GetTenantUrl(this.ExecutionContext.WebUrl), $"{_StringConstants.WEBAPI_RELATIVE_PATH}{_StringConstants.RESIZE_IMAGE_ENDPOINT}?itemUrl={Uri.EscapeDataString(itemUrl)}&width={width}&height={height}"));
            return await this.SendRequestAsync(requestUri);
        }

        /// <summary>
        /// Sizes given in pixels pass through unchanged; an unset size becomes DEFAULT_VALUE_NONE.
        /// The image is downloaded only when a size contains the percentage character.
        /// </summary>
        private async Task<(string, string)> CalculateAdjustedResizeValues(ListItem resizingItem)
        {
            var width = this.IsPropertySet(this._plainParameters.Width) ? this._plainParameters.Width : _StringConstants.DEFAULT_VALUE_NONE;
            var height = this.IsPropertySet(this._plainParameters.Height) ? this._plainParameters.Height : _StringConstants.DEFAULT_VALUE_NONE;

            bool shouldAdjustWidth = width.Contains(_StringConstants.PERCENTAGE_CHAR);
            bool shouldAdjustHeight = height.Contains(_StringConstants.PERCENTAGE_CHAR);

            // Do calculation if any of the values contains the '%' char
            if (shouldAdjustWidth || shouldAdjustHeight)
            {
                var currentImage = resizingItem.File;
                this.ExecutionContext.AppPrincialContext.Load(currentImage);
                await this.ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();

                var currentImageStream = currentImage.OpenBinaryStream();
                await this.ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();

                Image image = Image.FromStream(currentImageStream.Value);

                if (shouldAdjustWidth)
                {
                    int widthPercent = int.Parse(width.Replace(_StringConstants.PERCENTAGE_CHAR, string.Empty));
                    // Integer arithmetic truncates: a 333-pixel width at "50%" gives 333 * 50 /
                    // 100 = 166.
                    int newAdjustedWidth = image.Width * widthPercent / 100;
                    width = newAdjustedWidth.ToString();
                }

                if (shouldAdjustHeight)
                {
                    int heightPercent = int.Parse(height.Replace(_StringConstants.PERCENTAGE_CHAR, string.Empty));
                    int newAdjustedHeight = image.Height * heightPercent / 100;
                    height = newAdjustedHeight.ToString();
                }
            }

            return (width, height);
        }

        /// <summary>
        /// The request and the client are disposed once SendAsync returns; the response itself goes
        /// to the caller, which reads its content.
        /// </summary>
        private async Task<HttpResponseMessage> SendRequestAsync(Uri requestUri)
        {
            using (var request = new HttpRequestMessage())
            {
                request.RequestUri = requestUri;
                request.Method = HttpMethod.Get;

                using (var client = SPHttpClientProvider.CreateSharePointAPIRequestClient(request, this.ExecutionContext.WebUrl, this.ExecutionContext.ClientContext))
                {
                    return await client.SendAsync(request);
                }
            }
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Shape of the action output set by WriteOutput.
        /// </summary>
        private sealed class ResizeImageOutput
        {
            public int ItemId { get; set; }

            public string ExternalItemUrl { get; set; }

            public string AbsoluteItemUrl { get; set; }

            public string RelativeItemUrl { get; set; }
        }

        /// <summary>
        /// Parameter values after expression evaluation; ItemId, Width and Height stay strings, and
        /// Width and Height may hold a percentage.
        /// </summary>
        private sealed class ResizeImagePlainParameters
        {
            public string ListUrl { get; set; }

            public string ItemId { get; set; }

            public bool MoveToRecycleBin { get; set; }

            public string Width { get; set; }

            public string Height { get; set; }

            public bool ConvertToGrayscale { get; set; }
        }

        #endregion
    }
}
