/*
 * Extracts a .zip file stored in a SharePoint list item into a folder of a target library, then
 * reports where each extracted file went. ExecuteListActionAsync reads the evaluated settings into
 * MainActionData and checks the required ones. ExtractFilesAsync then ensures the base folder and
 * walks the archive entries, creating subfolders from entry paths and uploading each file.
 * Failures on single folders or files are logged as warnings and do not stop the run, so the
 * output lists only the files that were saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerActions.Common.Extensions;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.UnarchiveItem
{
    public class UnarchiveItemAction : Actions.ListCommon.ListAction
    {
        /// <summary>
        /// Filled at the start of ExecuteListActionAsync and read by ExtractFilesAsync, so
        /// extraction must run after it is set.
        /// </summary>
        private MainActionData _mainActionData;
        /// <summary>
        /// Compared with == against Path.GetExtension, so the match is case-sensitive: "a.ZIP" is
        /// rejected.
        /// </summary>
        private readonly string[] AcceptedExtensions = { ".zip" };

        // The keys under which the action reads its evaluated settings: their JSON names.
        private const string ITEM_ID_ARGS = "ListItemId";
        private const string LIBRARY_TITLE_ARGS = "ListUrl";
        private const string LIBRARY_RELATIVE_URL_ARGS = "TargetListUrl";
        private const string OverrideSubPath = "TargetFolder";
        private const string ShouldOverride = "ShouldOverride";

        public UnarchiveItemAction(UnarchiveItemActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected UnarchiveItemActionData ActionData { get; set; }

        /// <summary>
        /// Reads the evaluated expressions into MainActionData and checks that the item id and
        /// target library URL are set. Any extraction error is rethrown wrapped as "Cannot
        /// proceed".
        /// </summary>
        protected override async Task ExecuteListActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var model = GetEvaluationResultModel(evaluationResults);

            _mainActionData = new MainActionData
            {
                ItemId = model[ITEM_ID_ARGS]?.EvaluationResult?.ToString(),
                LibraryTitle = HttpUtility.UrlDecode(model[LIBRARY_TITLE_ARGS]?.EvaluationResult?.ToString()),
                LibraryRelativeUrl = HttpUtility.UrlDecode(model[LIBRARY_RELATIVE_URL_ARGS]?.EvaluationResult?.ToString()),
                OverrideSubPath = HttpUtility.UrlDecode(model[OverrideSubPath]?.EvaluationResult?.ToString()),
                ShouldOverride = GetBooleanFromExpression(model[ShouldOverride]?.EvaluationResult?.ToString()),
            };

            if (!IsPropertySet(_mainActionData.ItemId))
                throw new Exception("Item id property is not set");

            if (!IsPropertySet(_mainActionData.LibraryRelativeUrl))
                throw new Exception("Library title property is not set");

            try
            {
                await ExtractFilesAsync();
            }
            catch (Exception exc)
            {
                throw new Exception("Cannot proceed", exc);
            }
        }

        private async Task ExtractFilesAsync()
        {
            var appContext = ExecutionContext.AppPrincialContext;
            // The source list is located by LibraryTitle, while the target list is located by
            // LibraryRelativeUrl further down.
            var list = await ListActionDataManager.LoadListAsync(_mainActionData.LibraryTitle, ActionData.ListUrlType, LoadListProps);
            var mainItem = list.GetItemById(_mainActionData.ItemId);

            // The File must be loaded and the query run before its Name and ServerRelativeUrl can
            // be read.
            appContext.Load(mainItem, f => f.File);
            await appContext.ExecuteQueryRetryAsync();

            var zipFileName = Path.GetFileNameWithoutExtension(mainItem.File.Name);

            var extension = Path.GetExtension(mainItem.File.Name);
            if (!AcceptedExtensions.Any(e => e == extension))
            {
                throw new Exception($"Extracting files from ({extension}) extension is not allowed, only (.zip) archive files supported");
            }

            // An empty setting or "/" falls back to the archive name without extension, so
            // "reports.zip" extracts into folder "reports".
            var subPath = string.IsNullOrWhiteSpace(_mainActionData.OverrideSubPath) ||
                          _mainActionData.OverrideSubPath == "/"
                ? zipFileName
                : _mainActionData.OverrideSubPath;

            var manager = new ListActionDataManager(appContext);

            var targetList = await ListActionDataManager.LoadListAsync(_mainActionData.LibraryRelativeUrl, ActionData.ListUrlType, LoadListProps);
            FolderEnsureResult folderEnsureResult = manager.EnsureFolder(targetList, subPath);

            var fileDataProvider = new FileDataProvider(appContext);
            var stream = fileDataProvider.LoadFileStream(mainItem.File.ServerRelativeUrl);

            var uploadedFiles = new List<string>();
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                foreach (var entry in archive.Entries)
                {
                    // Directory entries such as "docs/" are skipped; their folders are created
                    // from the paths of the files inside them.
                    if (!entry.FullName.EndsWith("/"))
                    {
                        // Defaults to the base folder. If ensuring a subfolder fails, the file is
                        // still uploaded here.
                        var parentFolderResult = folderEnsureResult;
                        string newFilePath = entry.FullName;
                        if (newFilePath.Contains(@"/"))
                        {
                            // For the entry "docs/sub/a.txt" this gives "docs/sub", ensured under
                            // subPath as "reports/docs/sub", and the file name becomes "a.txt".
                            var newFolderPath = newFilePath.Substring(0, newFilePath.LastIndexOf('/'));
                            try
                            {
                                var path = $"{subPath}/{newFolderPath}";
                                parentFolderResult = manager.EnsureFolder(targetList, path);
                            }
                            catch (Exception exc)
                            {
                                WriteWarningToLogHistory($"Cannot create folder ({newFolderPath})", exc.Message);
                            }

                            newFilePath = newFilePath.Substring(newFilePath.LastIndexOf('/') + 1);
                        }


                        try
                        {
                            // The entry is buffered in memory and rewound to position 0 so the
                            // save reads it from the start.
                            using (var stream1 = entry.Open())
                            using (var memoryStream = new MemoryStream())
                            {
                                stream1.CopyTo(memoryStream);
                                memoryStream.Position = 0;

                                var file = new FileSaveData()
                                {
                                    FileName = newFilePath,
                                    FileStream = memoryStream,
                                    Folder = parentFolderResult.Folder,
                                    ShouldOverride = _mainActionData.ShouldOverride
                                };
                                var uploadedFile = fileDataProvider.SaveFile(file);

                                uploadedFiles.Add(uploadedFile.ServerRelativeUrl);
                            }
                        }
                        catch (Exception exc)
                        {
                            // A failed file is logged and skipped, and the loop goes on with the
                            // next entry.
                            WriteWarningToLogHistory($"File ({entry.Name}) cannot be extracted from zip archive", exc.Message);
                        }
                    }

                }
            }
            // FileId echoes the source item id. FilePath holds the server-relative URLs of the
            // uploaded files, in archive order.
            SetOutput(new { FileId = _mainActionData.ItemId, FilePath = uploadedFiles.ToArray() });
        }

        private sealed class MainActionData
        {
            public string ItemId { get; set; }
            public string LibraryTitle { get; set; }
            public string LibraryRelativeUrl { get; set; }
            public string OverrideSubPath { get; set; }
            public bool ShouldOverride { get; set; }
        }
    }
}
