/*
 * Builds a QR code PNG from evaluated action expressions, then either saves it into a SharePoint
 * document library or returns it as Base64. ExecuteListActionAsync first checks that the QR text
 * and the target type evaluated to non-empty values. It then copies the evaluated fields into a
 * private Request, validates the module size, renders a Bitmap with GenerateBitmap and encodes it
 * with BitmapToBytes. The target type picks the branch: the library branch loads the list,
 * normalises the file name, saves the bytes and reports the file's item ID, URLs and Base64 image
 * through SetOutput; the Base64 branch outputs only the image string; any other value throws.
 */
using QRCoder;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerAPI.Utilities.PathAPI;
using zenririx.SPApps.Common.ServerAPI.Utilities.SharePoint;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using IOPath = System.IO.Path;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateQRCode
{
    using Actions.ListItemCommon;

    public class GenerateQRCodeAction : ListItemAction
    {
        private GenerateQRCodeActionData _actionData;

        /// <summary>
        /// Only these two fields are checked up front for a non-empty value; the other evaluated
        /// fields are read without that check.
        /// </summary>
        private readonly string[] _requiredFields = new[]
        {
            RequiredFields.QRCode,
            RequiredFields.TargetType,
        };


        public GenerateQRCodeAction(
            GenerateQRCodeActionData actionData,
            ExecuteActionsRunnerData runnerData
        ) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected GenerateQRCodeActionData ActionData
        {
            get { return _actionData; }
            set { _actionData = value; }
        }

        protected override async Task ExecuteListActionAsync(
            Microsoft.SharePoint.Client.ListItem item,
            List<ExpressionEvaluationResult> evaluationResults
        )
        {
            // The results are indexed below by RequiredFields constants, one lookup per field.
            var evaluationResultDict = GetEvaluationResultModel(evaluationResults);

            foreach (var requiredField in _requiredFields)
            {
                // A null result and a result whose ToString is empty both count as missing, and
                // the first missing field aborts the action with its name in the message.
                if (string.IsNullOrEmpty(evaluationResultDict[requiredField].EvaluationResult?.ToString()))
                {
                    throw new Exception($"`{requiredField}` is empty!");
                }
            }


            // Only checks that a non-empty value parses as an int; the number itself is parsed
            // again when the Request is built. For example, "abc" throws here, while an empty
            // value passes and later becomes the default.
            var pixels_string = evaluationResultDict[RequiredFields.PixelsPerModule].EvaluationResult?.ToString();
            int pixels;
            if (!string.IsNullOrEmpty(pixels_string) && !Int32.TryParse(pixels_string, out pixels))
            {
                throw new Exception("Error! Wrong value in DotsPerModule!");
            }

            // Snapshot of the evaluated values. PixelsPerModule defaults to 5 when empty;
            // otherwise the string is parsed, which cannot fail here because of the check above.
            var request = new Request()
            {
                QRCode = evaluationResultDict[RequiredFields.QRCode].EvaluationResult?.ToString(),
                PixelsPerModule = !string.IsNullOrEmpty(evaluationResultDict[RequiredFields.PixelsPerModule].EvaluationResult?.ToString()) ? Int32.Parse(evaluationResultDict[RequiredFields.PixelsPerModule].EvaluationResult.ToString()) : 5,
                TargetType = evaluationResultDict[RequiredFields.TargetType].EvaluationResult?.ToString(),
                TargetFolder = evaluationResultDict[RequiredFields.TargetFolder].EvaluationResult?.ToString(),
                FileName = evaluationResultDict[RequiredFields.FileName].EvaluationResult?.ToString(),
                NameConflictBehavior = evaluationResultDict[RequiredFields.NameConflictBehavior].EvaluationResult?.ToString(),
            };

            // Accepted sizes are 1 through 9 pixels per module: "12" parses to 12 and throws here,
            // "0" throws, and the default 5 passes.
            if (request.PixelsPerModule <= 0 || request.PixelsPerModule >= 10)
            {
                throw new Exception("PixelsPerModule must be between 0 and 10!");
            }

            // The PNG bytes are produced before branching because both valid targets output them
            // as Base64.
            Bitmap bmp = GenerateBitmap(request.QRCode, request.PixelsPerModule);
            var bmpBytes = BitmapToBytes(bmp);

            // Parses the configured target type string into the TargetType enum, falling back to
            // NONE, which matches neither branch below and so reaches the throw.
            var targetType = StringEnum.Parse<TargetType>(ActionData.TargetType, global::zenririx.SPApps.Common.ServerActions.Common.TargetType.NONE);
            if (targetType == TargetType.TARGET_TYPE_SAVE_TO_LIBRARY)
            {
                var list = await ListActionDataManager.LoadListAsync(ActionData.ListUrl, ActionData.ListUrlType, LoadListProps).ConfigureAwait(false);

                // Forces a .png extension, compared case-insensitively: "qr.PNG" is kept,
                // "report." becomes "report.png" after the trailing dots are trimmed, and
                // "image.jpg" becomes "image.jpg.png".
                if (!request.FileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                {
                    request.FileName = request.FileName.TrimEnd('.') + ".png";
                }

                // Converts the evaluated conflict setting text into the conflict-resolution enum
                // that the save call expects.
                var nameConflictBehavior = global::zenririx.SPApps.Common.ServerAPI.Utilities.EnumUtil.ParseEnum<ESaveFileConflictResolveType>(request.NameConflictBehavior);

                var saveFileData = new SaveFileData
                {
                    FileBytes = bmpBytes,
                    ConflictBehavior = nameConflictBehavior,
                    List = list,
                    FileName = request.FileName,
                    FolderPath = request.TargetFolder,
                };

                // SaveFileToLibrary is called without awaiting; its result carries the stored
                // File, whose list item and URLs feed the output below.
                var saveResult = ListActionDataManager.SaveFileToLibrary(saveFileData);
                var file = saveResult.File;

                // The absolute URL joins the host part of the web URL with the file's
                // server-relative URL, which already starts at the host root.
                string tenantUrl = UrlUtility.GetHostUrl(ExecutionContext.WebUrl);
                var strBase64 = Convert.ToBase64String(bmpBytes);

                // SPGetListItem is a site-relative list form link built from the list ID and the
                // new file's item ID.
                var output = new SaveToLibraryOutput
                {
                    ID = file.ListItemAllFields.Id,
                    FileName = file.Name,
                    Url = UrlUtility.CombineUrl(tenantUrl, file.ServerRelativeUrl),
                    ServerRelativeUrl = file.ServerRelativeUrl,
                    SPGetListItem = $"_layouts/15/listform.aspx?PageType=4&ListId={list.Id}&ID={file.ListItemAllFields.Id}",
                    Base64QRCode = strBase64,
                };

                SetOutput(output);
            }
            else if (targetType == global::zenririx.SPApps.Common.ServerActions.Common.TargetType.TARGET_TYPE_STORE_BASE64)
            {
                var strBase64 = Convert.ToBase64String(bmpBytes);
                // Anonymous output holding only the Base64 image; nothing is written to SharePoint
                // in this branch.
                SetOutput(new { Base64QRCode = strBase64 });
            }
            else
            {
                throw new Exception("Target type is not valid!");
            }
        }

        /// <summary>
        /// Encodes the text at QRCoder's Q error-correction level and renders it as a bitmap in
        /// which each module is pixelsPerModule pixels square; the generator is disposed, and the
        /// returned Bitmap belongs to the caller.
        /// </summary>
        private Bitmap GenerateBitmap(string qrCode, int pixelsPerModule) {
            using (QRCodeGenerator qrGenerator = new QRCodeGenerator())
            {
                QRCode qrCodeFinal = new QRCode(qrGenerator.CreateQrCode(qrCode, QRCodeGenerator.ECCLevel.Q));
                return qrCodeFinal.GetGraphic(pixelsPerModule);
            }
        }

        /// <summary>
        /// Encodes the bitmap as PNG into memory and returns a copy of the written bytes, which
        /// stays valid after the stream is disposed.
        /// </summary>
        private byte[] BitmapToBytes(Bitmap bmp) {
            using (MemoryStream stream = new MemoryStream())
            {
                bmp.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Shape passed to SetOutput in the library branch.
        /// </summary>
        private sealed class SaveToLibraryOutput
        {
            public int ID { get; set; }

            public string FileName { get; set; }

            public string Url { get; set; }

            public string ServerRelativeUrl { get; set; }

            public string SPGetListItem { get; set; }

            public string Base64QRCode { get; set; }
        }

        /// <summary>
        /// Holds the evaluated values as strings, except the module size, which is already parsed
        /// and defaulted.
        /// </summary>
        private sealed class Request
        {
            public string QRCode { get; set; }

            public int PixelsPerModule { get; set; }

            public string TargetType { get; set; }

            public string TargetFolder { get; set; }

            public string FileName { get; set; }

            public string NameConflictBehavior { get; set; }
        }

    }
}
