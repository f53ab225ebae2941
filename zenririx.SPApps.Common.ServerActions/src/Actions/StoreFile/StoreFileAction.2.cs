/*
 * Saves file content supplied to an action into a SharePoint library. Source must first evaluate
 * to a non-empty value; the evaluated inputs are then gathered. The configured source type picks a
 * builder that turns Source into a stream and a file name. The stream is saved to the target
 * list's folder with the requested conflict behavior. The saved file's id, name, absolute and
 * server-relative URLs and its path inside the library become the action's output. Each builder
 * disposes its stream if building the name fails; otherwise the FileContentResult owns the stream
 * until the using block ends.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerActions.Configurations;
using zenririx.SPApps.Common.ServerActions.Exceptions;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerServices;
using zenririx.SPApps.Common.ServerUtilities;
using Microsoft.SharePoint.Client;
using System.Text.RegularExpressions;
using System.IO;

namespace zenririx.SPApps.Common.ServerActions.Actions.StoreFile
{
    public partial class StoreFileAction : ListAction
    {
        /// <summary>
        /// Inputs whose evaluated value must be non-empty before any work starts; only Source is
        /// listed, so an empty file name or folder passes this check.
        /// </summary>
        private static readonly string[] RequiredPropertiesNames =
        {
            Actions.StoreFile.InputData.Source
        };
        public StoreFileAction(StoreFileActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected new StoreFileActionData ActionData { get; set; }

        protected override async Task ExecuteListActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var evaluationResultModel = GetEvaluationResultModel(evaluationResults);

            foreach (var propertyName in RequiredPropertiesNames)
            {
                if (string.IsNullOrEmpty(evaluationResultModel[propertyName].EvaluationResult?.ToString()))
                {
                    throw new Exception(
                        $"{ActionName} Input Error: {propertyName} cannot be null or empty."
                    );
                }
            }

            var inputData = new StoreFileInput
            {
                Source = evaluationResultModel[Actions.StoreFile.InputData.Source].EvaluationResult?.ToString(),
                SourceType = evaluationResultModel[Actions.StoreFile.InputData.SourceType].EvaluationResult?.ToString(),
                FolderPath = evaluationResultModel[Actions.StoreFile.InputData.TargetFolder].EvaluationResult?.ToString(),
                FileName = evaluationResultModel[Actions.StoreFile.InputData.FileName].EvaluationResult?.ToString(),
                ConflictBehavior = evaluationResultModel[Actions.StoreFile.InputData.NameConflictBehavior].EvaluationResult?.ToString(),
            };

            // The source type comes from the configured ActionData rather than the evaluated
            // SourceType; any value other than the three handled ones reaches the default branch
            // and throws.
            using (var data = GetData(StringEnum.Parse<SourceType>(ActionData.SourceType, SourceType.NONE), inputData))
            {
                if (data.Stream == null)
                {
                    throw new Exception("Source stream is null.");
                }

                var targetList = await ListActionDataManager.LoadListAsync(ActionData.ListUrl, ActionData.ListUrlType, LoadListProps, false);
                // Parsed only after the stream exists, so a parse failure here still has the
                // stream released by the using block.
                var conflictBehavior = EnumUtil.ParseEnum<ESaveFileConflictResolveType>(inputData.ConflictBehavior);
                var outputData = new SaveFileData
                {
                    FileStream = data.Stream,
                    ConflictBehavior = conflictBehavior,
                    List = targetList,
                    FileName = data.FileName,
                    FolderPath = inputData.FolderPath
                };
                // Saving runs synchronously inside the using block, so the stream is open while it
                // is read and is disposed right after.
                var response = ListActionDataManager.SaveFileToLibrary(outputData);
                var savedFile = response.File;
                // Only the host part is kept because ServerRelativeUrl already starts at the
                // server root.
                var webUrl = UrlUtility.GetHostUrl(ExecutionContext.WebUrl);

                SetOutput(new StoreFileOutput
                {
                    ID = savedFile.ListItemAllFields.Id,
                    Name = savedFile.Name,
                    URL = UrlUtility.CombineUrl(webUrl, savedFile.ServerRelativeUrl),
                    ServerRelativeUrl = savedFile.ServerRelativeUrl,
                    RelativeUrlofLibrary = UrlUtility.CombineUrl("/", UrlUtility.CombineUrl(response.FolderLibraryRelativeUrl, savedFile.Name)).Substring(1)
                });
            }
        }

        private FileContentResult GetData(SourceType sourceType, StoreFileInput inputData)
        {
            switch (sourceType)
            {
                case SourceType.STORE_FILE_PATH:
                    return GetFileContentResultFromFilePath(inputData);
                case SourceType.STORE_BASE64:
                    return GetFileContentResultFromBase64(inputData);
                case SourceType.STORE_CONTENTENT:
                    return GetFileContentResultFromFileContent(inputData);
                default:
                    throw new Exception($"Source Type {sourceType} is note supported.");
            }
        }

        private FileContentResult GetFileContentResultFromBase64(StoreFileInput inputData)
        {
            // Remove Base64 data declaration https://developer.mozilla.org/en-US/docs/Web/HTTP/Data_URIs
            var extension = string.Empty;
            var sourceStr = inputData.Source;
            // Matches only png, jpeg or gif data URIs; for these the MIME type is kept for the
            // extension and the prefix is dropped, while any other input is treated as bare base64
            // text with no extension.
            var regex = Regex.Match(sourceStr, @"^data\:(?<type>image\/(png|jpeg|gif));(base64,)(?<rest>.*)");
            if (regex.Success)
            {
                extension = regex.Groups["type"].Value;
                sourceStr = regex.Groups["rest"].Value;
            }

            // Trim string
            sourceStr = sourceStr.Trim();

            // Base64 text comes in groups of four characters, so a length of 10 leaves remainder 2
            // and is rejected before decoding.
            if (sourceStr.Length % 4 > 0 || !Regex.IsMatch(sourceStr, @"[a-zA-Z0-9\+/]*={0,3}", RegexOptions.None))
            {
                throw new Exception("Source is invalid.");
            }

            // Decoding throws on characters outside the base64 alphabet before any stream exists
            // to clean up.
            var stream = new MemoryStream(Convert.FromBase64String(sourceStr));

            try
            {
                // For example image/png gives .png, so a file name of logo becomes logo.png, while
                // an unmatched type gives an empty extension and leaves the name as given.
                var fileExtension = GetFileExtension(extension);
                var fileName = this.GetFileName(inputData.FileName, fileExtension);

                return new FileContentResult
                {
                    Stream = stream,
                    FileName = fileName
                };
            }
            catch
            {
                stream.Dispose();
                throw;
            }
        }

        private FileContentResult GetFileContentResultFromFileContent(StoreFileInput inputData)
        {
            // Source is stored as UTF-8 text, and the file gets .txt when its name has no
            // extension.
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(inputData.Source));

            try
            {
                var fileExtension = ".txt";
                var fileName = this.GetFileName(inputData.FileName, fileExtension);

                return new FileContentResult
                {
                    Stream = stream,
                    FileName = fileName
                };
            }
            catch
            {
                stream.Dispose();
                throw;
            }
        }

        private string GetFileName(string inputFileName, string fileExtension)
        {
            // Path.GetExtension decides whether to append: report becomes report.txt, report.csv
            // stays as is, and a null name yields just the extension.
            return string.IsNullOrEmpty(Path.GetExtension(inputFileName)) ? inputFileName + fileExtension : inputFileName;
        }

        private static string GetFileExtension(string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
            {
                return string.Empty;
            }

            // Lower-cased and trimmed before matching so case and surrounding spaces in the MIME
            // type do not matter; unknown types give an empty extension.
            string processedType = extension.ToLower().Trim();
            switch (processedType)
            {
                case "image/png": return ".png";
                case "image/jpeg": return ".jpeg";
                case "image/gif": return ".gif";
            }

            return string.Empty;
        }

        private sealed class StoreFileOutput
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public string URL { get; set; }
            public string ServerRelativeUrl { get; set; }
            public string RelativeUrlofLibrary { get; set; }
        }

        private sealed class StoreFileInput
        {
            public string Source { get; set; }
            public string SourceType { get; set; }
            public string FolderPath { get; set; }
            public string FileName { get; set; }
            public string ConflictBehavior { get; set; }
        }

        public class FileContentResult : IDisposable
        {
            public Stream Stream { get; set; }
            public string FileName { get; set; }
            /// <summary>
            /// Clearing Stream after disposing it makes a second Dispose call do nothing.
            /// </summary>
            public void Dispose()
            {
                if (Stream != null)
                {
                    Stream.Dispose();
                    Stream = null;
                }
            }
        }
    }
}
