/*
 * Takes the document behind a SharePoint list item and checks its type against a MIME whitelist.
 * It then uploads the file to an Autodesk OSS bucket, creating the bucket first when it is
 * missing, and starts a Model Derivative translation job for the uploaded object.
 * ExecuteSpecificListActionAsync drives the flow: it reads the evaluated expression inputs into
 * the expressionsResult field, validates them, loads the file through the app principal CSOM
 * context, uploads it, starts the job and publishes the resulting IDs as output. The helper
 * methods read expressionsResult instead of taking it as a parameter, so it must be filled before
 * GetFileAsync or UploadFileAsync run.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.Actions.Autodesk.Services.Api;
using zenririx.SPApps.Common.ServerActions.Actions.Autodesk.Services.Api.Models;
using zenririx.SPApps.Common.ServerActions.Actions.Autodesk.UploadFileToAutodesk;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;

using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.Autodesk
{
    public class UploadFileToAutodeskAction : ListItemAction
    {
        public UploadFileToAutodeskAction(UploadFileToAutodeskActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            // Kept with its concrete type so later steps can read its members, such as the ListUrl
            // used by GetFileAsync.
            this.ActionData = actionData;
        }
        protected UploadFileToAutodeskActionData ActionData { get; set; }

        /// <summary>
        /// Lookup set of the MIME types allowed through; the check is an exact match against
        /// lower-case entries. A type not listed here, including application/octet-stream for a
        /// file without an extension, makes the action throw before anything is uploaded. A string
        /// repeated in the initializer collapses into one HashSet entry.
        /// </summary>
        private readonly HashSet<string> MIME_TYPES_WHITELIST = new HashSet<string>
            {"application/acad" /* DWG */, "image/gif" /* GIF */ , "image/vnd.dwg" /* DWG */, "image/vnd.dxf" /* DXF */ ,
            "image/x-dwg" /* DWG */ , "image/x-dxf" /* DXF */ , "image/x-icon" /* ICO */ , "image/jpeg" /* JFIF, PJPEG, JPEG, PJP, JPG */,
            "image/png" /* PNG */ , "image/x-xbitmap" /* XBM */ , "image/bmp" /* BMP, DIB */ , "image/x-cmu-raster" /* RAS */ ,
            "image/tiff" /* TIFF, TIF */ , "application/x-step" /* STP, STEP, S1, S4, S5, S7, S2, S3 */, "application/iges" /* IGES, IGS */,
            "application/x-iges" /* IGES, IGS */ , "model/iges" /* IGS, IGES */ , "application/sat" /* SAT */ , "application/x-hmbl" /* HMBL */,
            "application/vnd.ms-powerpoint", "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            "application/vnd.openxmlformats-officedocument.presentationml.slideshow" /* PPX */, "application/vnd.openxmlformats-officedocument.presentationml.template" /* POTX */,
            "application/vnd.ms-project" /* PPT, PUBLISHERRESOURCE */, "application/vnd.visio" /* VISIO */, "application/vnd.ms-publisher",
            "application/vnd.ms-excel", "application/msword" /* DOTM */ , "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" /* XLSX */,
            "application/vnd.openxmlformats-officedocument.wordprocessingml.document" /* DOCX */,
            "application/vnd.openxmlformats-officedocument.spreadsheetml.template" /* XLTX */, "application/vnd.openxmlformats-officedocument.wordprocessingml.template" /* DOTX*/,
            "application/vnd.ms-word.document.macroEnabled.12" /*  DOCM */, "application/vnd.ms-word.template.macroEnabled.12" /*  DOTM */, "application/vnd.ms-powerpoint.addin.macroEnabled.12" /* PPAM  */,
            "application/vnd.ms-powerpoint.template.macroEnabled.12" /* POTM */, "application/vnd.ms-powerpoint.slideshow.macroEnabled.12" /* PPSM */, "application/vnd.ms-powerpoint.presentation.macroEnabled.12" /*  PPTM */,
            "application/vnd.ms-excel.template.macroEnabled.12" /* XLTM */, "application/vnd.ms-excel.sheet.macroEnabled.12" /* XLSM */, "application/vnd.ms-excel.addin.macroEnabled.12" /* XLAM */,
            "application/vnd.ms-excel.sheet.binary.macroEnabled.12",
            "application/pdf", "application/vnd.adobe.photoshop" /* PSD */, "application/vnd.oasis.opendocument.graphics" /* ODG*/, "application/vnd.oasis.opendocument.presentation" /* ODP*/,
            "application/x-vnd.oasis.opendocument.spreadsheet-template","application/vnd.oasis.opendocument.spreadsheet" /* ODS */, "application/vnd.oasis.opendocument.text" /* ODT */, "application/ogg" /* ogg, ogv, ogx */,
            "video/mp4" /* mp4 */, "video/webm" /* webm */, "video/quicktime" /* mov */, "video/x-matroska" /* mkv */, "video/jpeg" /* mjpg, jpg, jpeg */,
            "video/x-msvideo" /* avi */, "video/3gpp" /* 3gpp */, "video/x-flv" /* flv */, "model/stl" /* stl */,
            "model/vnd.collada+xml" /* dae */, "application/dxf" /* dxf */, "application/x-nc" /* nc, nc0 */, "application/prt" /* prt, asm */,"application/step" /* stp, ste, step */,
            "application/vnd.3gpp.pic-bw-small" /* RCPROJ */, "application/x-autocad" /* DWG */, "application/step" /* STP, STEP */, "application/x-step" /* STP, STEP, S1, S4, S5, S7, S2, S3 */,
            "application/sla" /* STL */, "application/x-zip-compressed" /* ZIP */, "application/x-rar-compressed" /* RAR */ };

        /// <summary>
        /// Steps run strictly in order: read inputs, validate, load the file, check its type,
        /// upload, translate, output. An exception at any step stops the later ones, so an invalid
        /// input or unsupported type never reaches Autodesk.
        /// </summary>
        protected async override System.Threading.Tasks.Task ExecuteSpecificListActionAsync(List list, ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            // The returned model is indexed by the expression names from
            // UploadFileToAutodeskExpressionsHelper. A null evaluation result stays null below
            // because the ?. short-circuits the whole chain, including the ToLower on the bucket.
            var data = GetEvaluationResultModel(evaluationResults);
            // Stored in the field rather than a local because GetFileAsync and UploadFileAsync
            // read the list item ID, bucket and retention policy from it. The bucket is lowered
            // here, before validation, so an input such as "MyBucket" is checked and used as
            // "mybucket".
            expressionsResult = new UploadFileToAutodeskExpressionsResult
            {
                ListItemId = data[UploadFileToAutodeskExpressionsHelper.Expression_ListItemId].EvaluationResult?.ToString(),
                ClientId = data[UploadFileToAutodeskExpressionsHelper.Expression_ClientId].EvaluationResult?.ToString(),
                ClientSecret = data[UploadFileToAutodeskExpressionsHelper.Expression_ClientSecret].EvaluationResult?.ToString(),
                Bucket = data[UploadFileToAutodeskExpressionsHelper.Expression_Bucket].EvaluationResult?.ToString().ToLower(),
                RetentionPolicy = data[UploadFileToAutodeskExpressionsHelper.Expression_RetentionPolicy].EvaluationResult?.ToString()
            };

            // Validate
            ValidateExpressionResults(expressionsResult);

            // Get file
            var file = await GetFileAsync();
            // File_x0020_Type holds the file's extension (such as "pdf"), which gives its MIME
            // type; a file without an extension maps to application/octet-stream. The whitelist
            // entries are all lower case, so the MIME type is lowered before lookup.
            var mimeType = System.Web.MimeMapping.GetMimeMapping("." + file.ListItemAllFields["File_x0020_Type"]);
            // For a File_x0020_Type of "docx", the lookup key is ".docx", which maps to
            // application/vnd.openxmlformats-officedocument.wordprocessingml.document; that type
            // is listed, so the upload goes ahead.
            if (!MIME_TYPES_WHITELIST.Contains(mimeType.ToLower()))
            {
                throw new Exception("File Type not supported on Autodesk Platform");
            }

            // Upload File
            var ossApiService = new OssApiService(expressionsResult.ClientId, expressionsResult.ClientSecret);
            // The upload returns the object ID that both the translation job and the output need.
            ObjectUploadInfo uploadInfo = await UploadFileAsync(ossApiService, file);

            // Translation Job
            var modelDerivativeApiService = new ModelDerivativeApiService(expressionsResult.ClientId, expressionsResult.ClientSecret);
            // The job is started from the uploaded object's ID, and the response's Urn becomes the
            // manifest URN in the output.
            TranslationJobResponse response = await StartTranslationJobAsync(modelDerivativeApiService, uploadInfo.ObjectId);

            // Output
            UploadFileToAutodeskOutput output = new UploadFileToAutodeskOutput
            {
                ItemID = int.Parse(expressionsResult.ListItemId),
                FileName = file.Name,
                FileServerRelativeURL = file.ServerRelativeUrl,
                AutodeskBucketName = expressionsResult.Bucket,
                AutodeskFileID = uploadInfo.ObjectId,
                AutodeskFileManifestURN = response.Urn
            };
            // Publishes the item ID as an integer, the SharePoint file name and server-relative
            // URL, the lowered bucket name, and the Autodesk object ID and manifest URN.
            SetOutput(output);
        }

        /// <summary>
        /// Checks run in order and throw on the first failure, so only one message is reported per
        /// run: credentials first, then the bucket, then the list item ID.
        /// </summary>
        private void ValidateExpressionResults(UploadFileToAutodeskExpressionsResult result)
        {
            if (!IsPropertySet(result.ClientId))
            {
                throw new Exception("Autodesk Client ID input not set");
            }
            if (!IsPropertySet(result.ClientSecret))
            {
                throw new Exception("Autodesk Client Secret input not set");
            }
            if (!IsPropertySet(result.Bucket))
            {
                throw new Exception("Autodesk Bucket input not set");
            }
            // This length test gives its own message before the regex, which also enforces 3 to
            // 128 characters. "ab" fails here, while "my bucket" passes the length test but fails
            // the regex because of the space.
            if (result.Bucket.Length < 3 || result.Bucket.Length > 128)
            {
                throw new Exception("Autodesk: Bucket input must be between 3-128 characters long");
            }
            if (!Regex.IsMatch(result.Bucket, "^[-_.a-zA-Z0-9]{3,128}$"))
            {
                throw new Exception("Autodesk: Bucket input can only contains  -_.a-zA-Z0-9");
            }
            // Only presence is checked here; parsing the ID as a number happens later, in
            // ParseItemId within GetFileAsync and in int.Parse when the output is built.
            if (!IsPropertySet(result.ListItemId)) {
                throw new Exception("Autodesk: ListItemID input not set");
            }
        }


        private async System.Threading.Tasks.Task<File> GetFileAsync()
        {
            // The list comes from the configured ListUrl on the current site, and the item is
            // found by the list item ID input.
            var list = await ListActionDataManager.LoadListAsync(ActionData.ListUrl, ListUrlType.CURRENT_SITE_URL_TYPE.GetStringValue(), LoadListProps);
            var itemId = ListActionDataManager.ParseItemId(expressionsResult.ListItemId);
            var item = list.GetItemById(itemId);

            // CSOM batches requests: Load only queues the File property, and item.File can be read
            // only after ExecuteQueryRetryAsync returns.
            ExecutionContext.AppPrincialContext.Load(item, i => i.File);
            await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();
            var file = item.File;

            // A second round trip loads the File_x0020_Type field of the file's list item, which
            // the MIME check in ExecuteSpecificListActionAsync reads.
            ExecutionContext.AppPrincialContext.Load(file, f => f.ListItemAllFields["File_x0020_Type"]);
            await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();
            return file;
        }


        /// <summary>
        /// Runs after validation, so the bucket name is set and matches the allowed pattern.
        /// </summary>
        private async System.Threading.Tasks.Task<ObjectUploadInfo> UploadFileAsync(OssApiService ossApiService, File file)
        {
            // Create bucket if not exists
            Bucket bucketDetails = await ossApiService.GetBucketDetails(expressionsResult.Bucket);
            // A null result from GetBucketDetails is taken to mean the bucket does not exist. The
            // retention policy input is used only on this path; an existing bucket is reused as it
            // is.
            if (bucketDetails == null)
            {
                await ossApiService.CreateBucket(expressionsResult.Bucket, expressionsResult.RetentionPolicy);
            }

            // OpenBinaryStream returns a ClientResult whose Value is filled only by the following
            // query, so ExecuteQueryRetryAsync must run before fileContents.Value is read.
            var fileContents = file.OpenBinaryStream();
            await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();
            // The object is stored in the bucket under the SharePoint file name.
            return await ossApiService.UploadFileToBucket(expressionsResult.Bucket, file.Name, fileContents.Value);
        }

        private async System.Threading.Tasks.Task<TranslationJobResponse> StartTranslationJobAsync(ModelDerivativeApiService modelDerivativeApiService, string objectId)
        {
            // Passes the object ID through and returns the service's response unchanged.
            return await modelDerivativeApiService.StartTranslationJob(objectId);
        }

        #region Private members
        /// <summary>
        /// Null until ExecuteSpecificListActionAsync fills it; it holds the shared inputs for the
        /// helper methods.
        /// </summary>
        private UploadFileToAutodeskExpressionsResult expressionsResult = null;
        #endregion
    }
}
