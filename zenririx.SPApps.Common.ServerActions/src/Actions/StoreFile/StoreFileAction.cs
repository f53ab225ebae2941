/*
 * Stores a file in a SharePoint document library from evaluated action expressions, then publishes
 * details of the saved file as the action's output. ExecuteListActionAsync checks that the Source
 * result is not empty and gathers the evaluated strings into a DataResult. The configured
 * SourceType then picks one of three readers, which turns the source text into a stream and a file
 * name. The stream is wrapped in a disposable FileContentResult and held open only while the
 * target list is loaded and the file is saved through ListActionDataManager. Afterwards, the saved
 * file's id, name and URLs are packed into StoreFileOutput and handed to SetOutput.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.StoreFile
{
    public partial class StoreFileAction : ListAction
    {
        /// <summary>
        /// Names of evaluation results that must hold a non-empty value before any work is done;
        /// the other inputs may be empty.
        /// </summary>
        private readonly string[] arrParametersNeed = new string[] { "Source" };

        public StoreFileAction(StoreFileActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected StoreFileActionData ActionData { get; set; }

        /// <summary>
        /// Every string input comes from evaluationResults, except SourceType and the list location
        /// used to load the list, which come from ActionData.
        /// </summary>
        protected override async Task ExecuteListActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var evaluationResultModel = GetEvaluationResultModel(evaluationResults);

            foreach (var para in arrParametersNeed)
            {
                // The null-conditional means a missing value and an empty string both fail here,
                // and the exception names the parameter, for example "Source".
                if (string.IsNullOrEmpty(evaluationResultModel[para].EvaluationResult?.ToString()))
                {
                    throw new Exception($"Evaluation Result with value {para} is Empty ");
                }
            }

            // Collects the evaluated values as strings; any result that evaluated to null stays
            // null here rather than failing.
            var dataResult = new DataResult
            {
                data_source = evaluationResultModel["Source"].EvaluationResult?.ToString(),
                data_documentlibrarypath = evaluationResultModel["ListUrl"].EvaluationResult?.ToString(),
                data_folderpath = evaluationResultModel[StoreFileInputParameters.folderpath].EvaluationResult?.ToString(),
                data_filename = evaluationResultModel["FileName"].EvaluationResult?.ToString(),
                data_conflictbehavior = evaluationResultModel[StoreFileInputParameters.conflictbehavior].EvaluationResult?.ToString()

            };

            // NONE is passed as the second argument; a result of NONE, or any type without a case
            // in GetFileContentResult, reaches its default branch and throws.
            var sourceType = StringEnum.Parse(ActionData.SourceType, SourceType.NONE);

            // The using block owns the stream from here on, so the stream is disposed after the
            // save completes or if loading or saving throws.
            using (var fileContentResult = GetFileContentResult(sourceType, dataResult))
            {
                // Guards against a reader that returned a result without a stream.
                if (fileContentResult.Stream == null)
                {
                    throw new Exception("FileStream is empty");
                }

                //Load List
                var list = await ListActionDataManager.LoadListAsync(ActionData.ListUrl, ActionData.ListUrlType, LoadListProps, false);
                // The conflict setting arrives as an evaluated string and is turned into
                // ESaveFileConflictResolveType before it is passed to the save.
                var saveFileConflictResolveType = EnumUtil.ParseEnum<ESaveFileConflictResolveType>(dataResult.data_conflictbehavior);
                //Save file
                var saveFileData = new SaveFileData
                {
                    FileStream = fileContentResult.Stream,
                    ConflictBehavior = saveFileConflictResolveType,
                    List = list,
                    FileName = fileContentResult.FileName,
                    FolderPath = dataResult.data_folderpath
                };

                // The save runs synchronously while the stream is still open inside the using
                // block. Its result supplies both the saved file and the folder path relative to
                // the library.
                var fileResult = ListActionDataManager.SaveFileToLibrary(saveFileData);
                var file = fileResult.File;

                // Set Output Variables
                var baseActionPath = UrlUtility.GetHostUrl(ExecutionContext.WebUrl);
                // Url joins the host part of the web URL with the file's server-relative URL.
                // LibraryRelativeUrl combines the folder and file name under "/", and Substring(1)
                // then drops the first character of that combined path.
                var storeFileOutput = new StoreFileOutput
                {
                    ItemID = file.ListItemAllFields.Id,
                    FileName = file.Name,
                    Url = UrlUtility.CombineUrl(baseActionPath, file.ServerRelativeUrl),
                    ServerRelativeUrl = file.ServerRelativeUrl,
                    LibraryRelativeUrl = UrlUtility.CombineUrl("/", UrlUtility.CombineUrl(fileResult.FolderLibraryRelativeUrl, file.Name)).Substring(1)
                };
                // Publishes the collected values as the action's output variables.
                SetOutput(storeFileOutput);
            }
        }

        /// <summary>
        /// Chooses the reader by source type: a path, Base64 text, or literal content. Each reader
        /// returns a new FileContentResult, which the caller must dispose.
        /// </summary>
        private FileContentResult GetFileContentResult(SourceType sourceType, DataResult dataResult)
        {
            switch (sourceType)
            {
                case SourceType.STORE_FILE_PATH:
                    return GetFileContentResultFromPathType(dataResult);
                case SourceType.STORE_BASE64:
                    return GetFileContentResultFromBas64Type(dataResult);
                case SourceType.STORE_CONTENTENT:
                    return GetFileContentResultFromContentType(dataResult);
                default:
                    throw new Exception($"The type {sourceType} is not already support in this action");
            }
        }

        /// <summary>
        /// Decodes Base64 text into an in-memory stream; the text may be preceded by a header that
        /// names a MIME type.
        /// </summary>
        private FileContentResult GetFileContentResultFromBas64Type(DataResult dataResult)
        {
            string parameterName = string.Empty;

            //Check if has a head information then retrieve the base64 content
            string matchHeader = dataResult.data_source;
            // When the header pattern matches, the parameter group supplies the MIME type and the
            // data group supplies the Base64 payload. When it does not match, the whole source is
            // treated as the payload and the MIME type stays empty, which later yields no default
            // extension.
            Match match = Regex.Match(matchHeader, StoreFileActionConstant.DataUrlSchemeRegex);
            if (match.Success)
            {
                parameterName = match.Groups[StoreFileActionConstant.ParameterGroupIndex].Value;
                matchHeader = match.Groups[StoreFileActionConstant.DataGroupIndex].Value;
            }

            matchHeader = matchHeader.Trim();
            // The length must divide by four before the pattern is checked. So "QUJD" (4
            // characters) can proceed, while "QUJ" (3 characters) goes straight to the exception
            // below.
            if (matchHeader.Length % 4 == 0 && Regex.IsMatch(matchHeader, StoreFileActionConstant.Base64StringRegex))
            {                
                // Base64 String                
                MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(matchHeader));
                // If building the result throws, the stream is disposed here because no caller
                // owns it yet.
                try
                {
                    // The MIME type maps to an extension, which is only appended when the
                    // requested file name has none.
                    string fileNameDefault = GetMIMEType(parameterName);
                    string fileName = GetFileNameFromFolderAndName(dataResult.data_filename, fileNameDefault);
                    return new FileContentResult()
                    {
                        Stream = memoryStream,
                        FileName = fileName,
                    };
                }
                catch
                {
                    memoryStream.Dispose();
                    throw;
                }

            }

            // Reached when the text fails the length check or the pattern check.
            throw new Exception("Could not read image from Base64String.");
        }

        /// <summary>
        /// Treats the source as literal text encoded as UTF-8 bytes. The file gets the default text
        /// extension unless its name already has one.
        /// </summary>
        private FileContentResult GetFileContentResultFromContentType(DataResult dataResult)
        {
            var memoryStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(dataResult.data_source));
            try
            {
                string extension = StoreFileActionConstant.defaultTxtExtension;
                string fileName = GetFileNameFromFolderAndName(dataResult.data_filename, extension);
                return new FileContentResult()
                {
                    Stream = memoryStream,
                    FileName = fileName,
                };
            }
            catch
            {
                memoryStream.Dispose();
                throw;
            }
        }


        /// <summary>
        /// Keeps fileName as it is when Path.GetExtension finds an extension, as in "report.pdf";
        /// otherwise it appends the extension, so "report" with ".csv" becomes "report.csv". A null
        /// name yields the extension alone, and an empty extension leaves the name unchanged.
        /// </summary>
        private string GetFileNameFromFolderAndName(string fileName, string extension)
        {
            if (!string.IsNullOrEmpty(Path.GetExtension(fileName)))
            {
                return fileName;
            }
            return $"{fileName}{extension}";
        }


        /// <summary>
        /// Maps a MIME type string to a default file extension, returning an empty string for blank
        /// or unknown types.
        /// </summary>
        private string GetMIMEType(string MIME)
        {
            if (string.IsNullOrWhiteSpace(MIME))
            {
                return string.Empty;
            }

            // The comparison uses the lower-cased, trimmed value, so only constants written in
            // lower case can match.
            switch (MIME.ToLower().Trim())
            {
                case StoreFileActionConstant.ImgPNGMIME:
                    return StoreFileActionConstant.defaultPNGExtension;
                case StoreFileActionConstant.JpegMime:
                    return StoreFileActionConstant.defaultExtension;
                case StoreFileActionConstant.WebpMIME:
                    return StoreFileActionConstant.defaultWebEXTension;
                case StoreFileActionConstant.ImgJpegMIME:
                    return StoreFileActionConstant.defaultExtension;
                case StoreFileActionConstant.ApplicationJsonMime:
                    return StoreFileActionConstant.defaultJsonExtension;
                case StoreFileActionConstant.SheetMime:
                    return StoreFileActionConstant.defaultXlsxExtension;
                case StoreFileActionConstant.ImgGifMIME:
                    return StoreFileActionConstant.defaultGIFExtension;
                case StoreFileActionConstant.ImgTiffMIME:
                    return StoreFileActionConstant.defaultTIFFExtension;
                case StoreFileActionConstant.DocMime:
                    return StoreFileActionConstant.defaultDocExtension;
                case StoreFileActionConstant.PdfMime:
                    return StoreFileActionConstant.defaultPdfExtension;
                case StoreFileActionConstant.TXTMIME:
                    return StoreFileActionConstant.defaultTxtExtension;
                case StoreFileActionConstant.DocXMime:
                    return StoreFileActionConstant.defaultDocXExtension;
                case StoreFileActionConstant.HTMLMIME:
                    return StoreFileActionConstant.defaultHtmlExtension;
                case StoreFileActionConstant.TextHtmlMIME:
                    return StoreFileActionConstant.defaultTextHtmlExtension;
                case StoreFileActionConstant.JsonMime:
                    return StoreFileActionConstant.defaultJsonExtension;
                case StoreFileActionConstant.TextJson:
                    return StoreFileActionConstant.defaultTextJsonExtension;
                case StoreFileActionConstant.JsonUTF8Mime:
                    return StoreFileActionConstant.defaultJsonExtension;
                case StoreFileActionConstant.TextMime:
                    return StoreFileActionConstant.defaultTextExtension;
                default:
                    return string.Empty;
            }
        }


        /// <summary>
        /// Evaluated string inputs for one execution, passed to the source readers.
        /// </summary>
        private class DataResult
        {
            public string data_source { get; set; }

            public string data_filename { get; set; }

            public string data_documentlibrarypath { get; set; }

            public string data_folderpath { get; set; }

            public string data_conflictbehavior { get; set; }
        }

        /// <summary>
        /// Shape of the values passed to SetOutput after a successful save.
        /// </summary>
        internal class StoreFileOutput
        {
            public int ItemID { get; set; }
            public string FileName { get; set; }
            public string Url { get; set; }
            public string ServerRelativeUrl { get; set; }
            public string LibraryRelativeUrl { get; set; }
        }

        /// <summary>
        /// Pairs the content stream with the resolved file name; disposing the pair disposes the
        /// stream.
        /// </summary>
        public class FileContentResult : IDisposable
        {
            public Stream Stream { get; set; }
            public string FileName { get; set; }

            public void Dispose()
            {
                // Clearing Stream after disposal makes repeated Dispose calls do nothing.
                if (Stream != null)
                {
                    Stream.Dispose();
                    Stream = null;
                }
            }
        }
    }
}
