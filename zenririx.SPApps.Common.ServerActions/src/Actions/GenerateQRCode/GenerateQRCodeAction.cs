/*
 * Generates a QR code image for a list item action and either saves it as a PNG file in a
 * SharePoint library or returns it as a Base64 string. ExecuteListActionAsync looks up evaluated
 * expression results by property name, checks the required inputs and the pixel size, and builds a
 * GenerateQRCodeRequest. It then renders the bitmap through GenerateQRCode, converts it to PNG
 * bytes with GetBitmapFileBytes and branches on the target type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using QRCoder;
using zenririx.Common.ServiceData.Services.Enums;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerActions.Outputs;
using zenririx.SPApps.Common.ServerActions.PropertyDefaultValues.Workflows;
using zenririx.SPApps.Common.ServerAPI;
using zenririx.SPApps.Common.ServerAPI.Providers.SPService;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateQRCode
{
    public class GenerateQRCodeAction : ListItemAction
    {
        #region Constructor
        public GenerateQRCodeAction(GenerateQRCodeActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            // Kept as the typed GenerateQRCodeActionData so members can be read without casting;
            // the base constructor receives the same object.
            ActionData = actionData;
        }
        #endregion

        #region Properties
        protected GenerateQRCodeActionData ActionData { get; set; }
        /// <summary>
        /// Names of inputs that must evaluate to a non-empty value, used as keys into the
        /// evaluation results; a new array is built on each access.
        /// </summary>
        private string[] EvaluationVariableList => new string[]
        {
            nameof(ActionData.QRCode),
            nameof(ActionData.TargetType)
        };
        #endregion

        #region Methods
        /// <summary>
        /// Every validation throws before anything is written to SharePoint.
        /// </summary>
        protected override async Task ExecuteListActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var valueEvaluation = GetEvaluationResultModel(evaluationResults);
            foreach (var evaluationItem in EvaluationVariableList)
            {
                if (string.IsNullOrEmpty(valueEvaluation[evaluationItem].EvaluationResult?.ToString()))
                {
                    throw new Exception($"{Constants.StringTypes.STR_TYPE_CUSTOM_RECIPIENTS}{evaluationItem} {BasePropertiesValue.StringTypeCustomRecipientsValue}");
                }
            }

            var pixelsPerModuleInput = valueEvaluation[nameof(ActionData.PixelsPerModule)].EvaluationResult?.ToString();

            // An empty PixelsPerModule is allowed and later falls back to 5; a value such as "abc"
            // or "4.5" fails int.TryParse and throws here, which also guards the int.Parse in the
            // request initializer.
            if (!string.IsNullOrEmpty(pixelsPerModuleInput) && !int.TryParse(pixelsPerModuleInput, out int pixelsPerModule))
            {
                  throw new Exception("Please check input Pixel Per Module");
            }

            // Define variables
            var generateInputs = new GenerateQRCodeRequest()
            {
                QRCodeText = valueEvaluation[nameof(ActionData.QRCode)].EvaluationResult?.ToString(),
                PixelPerModule = !string.IsNullOrEmpty(valueEvaluation[nameof(ActionData.PixelsPerModule)].EvaluationResult?.ToString())
                                ? int.Parse(valueEvaluation[nameof(ActionData.PixelsPerModule)].EvaluationResult.ToString())
                                : 5,
                TargetType = valueEvaluation[nameof(ActionData.TargetType)].EvaluationResult?.ToString(),
                TargetFolder = valueEvaluation[nameof(ActionData.TargetFolder)].EvaluationResult?.ToString(),
                FileName = valueEvaluation[nameof(ActionData.FileName)].EvaluationResult?.ToString(),
                NameConflictBehavior = valueEvaluation[nameof(ActionData.NameConflictBehavior)].EvaluationResult?.ToString()
            };

            // Validate
            if (generateInputs.PixelPerModule <= 0
                || generateInputs.PixelPerModule >= 10)
            {
                // Only 1 through 9 pass: the default 5 or "9" continue, while "0", "-2" or "10"
                // throw.
                throw new Exception("Please check input Pixel Per Module. It must be between 1 and 9");
            }

            // Generate QR Code and save to SharePoint
            var qrCodeBitmap = GenerateQRCode(generateInputs.QRCodeText, generateInputs.PixelPerModule);
            var qrCodeBytes = GetBitmapFileBytes(qrCodeBitmap);
            // The branch follows the configured ActionData.TargetType string, not the evaluated
            // value checked above; a string that does not parse gives TargetType.NONE, which
            // reaches the final else.
            var targetType = StringEnum.Parse<TargetType>(ActionData.TargetType, TargetType.NONE);

            if (targetType == TargetType.TARGET_TYPE_SAVE_TO_LIBRARY)
            {
                // The destination library is the action's configured list, loaded from ListUrl and
                // ListUrlType.
                var list = await ListActionDataManager.LoadListAsync(ActionData.ListUrl, ActionData.ListUrlType, LoadListProps);

                // The check ignores case, so a name ending in the extension in any letter case is
                // kept; otherwise trailing dots are trimmed first, so "code." becomes "code" plus
                // the extension without a doubled dot.
                if (!generateInputs.FileName.EndsWith(BasePropertiesValue.IMAGE_EXT_PNG, StringComparison.OrdinalIgnoreCase))
                {
                    generateInputs.FileName = generateInputs.FileName.TrimEnd('.') + BasePropertiesValue.IMAGE_EXT_PNG;
                }

                // Create file in library
                ESaveFileConflictResolveType conflictBehavior = EnumUtil.ParseEnum<ESaveFileConflictResolveType>(generateInputs.NameConflictBehavior);
                // The folder and conflict behavior come from the evaluated inputs; the conflict
                // value is parsed into ESaveFileConflictResolveType just above.
                var saveFileData = new SaveFileData
                {
                    FileBytes = qrCodeBytes,
                    ConflictBehavior = conflictBehavior,
                    List = list, // Current list
                    FileName = generateInputs.FileName,
                    FolderPath = generateInputs.TargetFolder
                };
                // The result carries the saved File and its folder path relative to the library,
                // which LibraryRelativeUrl needs.
                var savedFileResult = ListActionDataManager.SaveFileToLibrary(saveFileData);
                var savedFile = savedFileResult.File;

                // Output
                var hostUrl = UrlUtility.GetHostUrl(ExecutionContext.WebUrl);
                var saveBase64 = Convert.ToBase64String(qrCodeBytes);
                // Url joins the host of the current web with the server-relative URL;
                // LibraryRelativeUrl joins folder path and file name under "/", and Substring(1)
                // then drops the first character.
                var qrcodeOutput = new GenerateQRCodeOutput
                {
                    ItemID = savedFile.ListItemAllFields.Id,
                    FileName = savedFile.Name,
                    Url = UrlUtility.CombineUrl(hostUrl, savedFile.ServerRelativeUrl),
                    ServerRelativeUrl = savedFile.ServerRelativeUrl,
                    LibraryRelativeUrl = UrlUtility.CombineUrl("/", UrlUtility.CombineUrl(savedFileResult.FolderLibraryRelativeUrl, savedFile.Name)).Substring(1),
                    Base64 = saveBase64,
                };
                SetOutput(qrcodeOutput);
            }
            else if (targetType == TargetType.TARGET_TYPE_STORE_BASE64)
            {
                var outputText = Convert.ToBase64String(qrCodeBytes);
                this.SetOutput(new BaseActionOutputModel<string>(outputText));
            }
            else
            {
                // Reached for TargetType.NONE or any value other than the two handled targets.
                throw new Exception(Constants.ExceptionMessages.CHOOSE_RESULTS_OUTPUT_TYPE);
            }
        }
        #endregion

        #region GenerateQRCode
        
        /// <summary>
        /// Uses error correction level Q, which in the QR standard can recover about a quarter of
        /// the code, and draws each module as a square of pixelPerModuleProvided pixels, so the
        /// image size grows linearly with it. The Bitmap is returned to the caller.
        /// </summary>
        private Bitmap GenerateQRCode(string qrCodeText, int pixelPerModuleProvided)
        {
            using (var qrGenerator = new QRCodeGenerator())
            {
                var qrCodeData = qrGenerator.CreateQrCode(qrCodeText, QRCodeGenerator.ECCLevel.Q);
                var qrCode = new QRCode(qrCodeData);
                Bitmap qrBitMap = qrCode.GetGraphic(pixelPerModuleProvided);
                return qrBitMap;
            }
        }

        /// <summary>
        /// Writes the bitmap into an in-memory PNG and copies the buffer out before the stream is
        /// disposed.
        /// </summary>
        private byte[] GetBitmapFileBytes(Bitmap bitmap)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                bitmap.Save(memoryStream, ImageFormat.Png);
                return memoryStream.ToArray();
            }
        }
        #endregion

        #region Sub class
        /// <summary>
        /// Holds the evaluated inputs as plain values; FileName is changed in place when the
        /// extension is added.
        /// </summary>
        private sealed class GenerateQRCodeRequest
        {
            public string QRCodeText { get; set; }
            public int PixelPerModule { get; set; }
            public string TargetType { get; set; }
            public string TargetFolder { get; set; }
            public string FileName { get; set; }
            public string NameConflictBehavior { get; set; }
        }

        /// <summary>
        /// Output shape in library mode: new item ID, file name, URLs and the image as Base64.
        /// </summary>
        internal class GenerateQRCodeOutput
        {
            public int ItemID { get; set; }
            public string FileName { get; set; }
            public string Url { get; set; }
            public string ServerRelativeUrl { get; set; }
            public string LibraryRelativeUrl { get; set; }
            public string Base64 { get; set; }
        }
      
        #endregion
    }
}
