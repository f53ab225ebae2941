/*
 * Merges PDF files chosen from SharePoint document libraries into one PDF and uploads it to a
 * target library. ExecuteListActionAsync reads the evaluated expressions and checks the target. It
 * then calls GetFilePathsAsync to turn each source's list URL and item ids into file paths, hands
 * those paths to MergePdfFiles, and passes the resulting stream to SaveFile before publishing the
 * new file's details as output. ProcessEvaluationActionDataProperties flattens the Sources
 * collection into named entries, and GetFilePathsAsync reads them back through
 * GetSourceEvaluationPropName, so both must build the same names. The expressionModels field is
 * filled at the start of each run and read later by SaveFile.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerActions.Common.ExcelImport;
using zenririx.SPApps.Common.ServerActions.DAPI;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace zenririx.SPApps.Common.ServerActions.Actions.MergePdfDocuments
{
    public class MergePdfDocumentsAction : zenririx.SPApps.Common.ServerActions.Actions.ListCommon.ListAction
    {
        private const string SourcesPropertyName = "Sources";
        private const string TargetFileNamePropertyName = "TargetFileName";
        /// <summary>
        /// Limit on the summed length of all selected files; GetMbInString renders it as 110.0
        /// (115343360 / 1024 / 1024).
        /// </summary>
        private const long MaxTotalSizeBytes = 115343360L;

        /// <summary>
        /// Filled by ExecuteListActionAsync before anything else reads it; SaveFile depends on it
        /// being set first.
        /// </summary>
        private MergePdfDocumentsActionExpressionsResults expressionModels;
        private MergePdfDocumentsActionData actionData;

        public MergePdfDocumentsAction(MergePdfDocumentsActionData actionData, ExecuteActionsRunnerData runnerData)
            : base(actionData, runnerData)
        {
            this.ActionData = actionData;
            this.CancellationToken = runnerData.CancellationToken;
        }

        private CancellationToken CancellationToken { get; }

        protected MergePdfDocumentsActionData ActionData
        {
            get => this.actionData;
            set => this.actionData = value;
        }


        /// <summary>
        /// Executes the list action asynchronously, e.g. save file to library.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="evaluationResults">The evaluation results.</param>
        /// <returns>Task.</returns>
        protected override async Task ExecuteListActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            // Results are keyed by property name, including the flattened per-source names built
            // in ProcessEvaluationActionDataProperties.
            var evaluationModels = this.GetEvaluationResultModel(evaluationResults);

            // The file name is validated while building this model, so a blank name fails before
            // any list is loaded.
            this.expressionModels = new MergePdfDocumentsActionExpressionsResults
            {
                TargetListUrl = evaluationModels[MergePdfDocumentsSourceData.TargetListUrlProperty].EvaluationResult?.ToString(),
                TargetListUrlType = evaluationModels[MergePdfDocumentsSourceData.TargetListUrlTypeProperty].EvaluationResult?.ToString(),
                TargetFileName = this.ValidateTargetFileName(evaluationModels[TargetFileNamePropertyName].EvaluationResult?.ToString()),
                TargetFolderPath = evaluationModels[MergePdfDocumentsSourceData.TargetFolderPathProperty].EvaluationResult?.ToString()
            };

            string conflictBehaviourStr = evaluationModels[MergePdfDocumentsActionData.ConflictBehaviourProperty].EvaluationResult?.ToString();
            this.expressionModels.ConflictBehaviour = EnumUtil.ParseEnum<ESaveFileConflictResolveType>(conflictBehaviourStr);

            ListUrlType listUrlType = StringEnum.Parse(
                this.expressionModels.TargetListUrlType, ListUrlType.NONE);

            // A dynamic URL must resolve to a list in the current web; source lists get the same
            // check in GetFilePathsAsync.
            if (listUrlType == ListUrlType.DYNAMIC && !this.IsListFromCurrentSite(this.expressionModels.TargetListUrl))
            {
                throw new Exception(ActionConstants.ACTION_LIST_FROM_CURRENT_SITE_ONLY);
            }

            var targetList = await this.ListActionDataManager.LoadListAsync(
                this.expressionModels.TargetListUrl,
                ActionConstants.ACTION_LIST_PARAM_NAME,
                LoadListProps,
                false);

            // With FAIL, an existing file is reported here, before any source is downloaded or
            // merged, rather than after the merge.
            if (this.expressionModels.ConflictBehaviour == ESaveFileConflictResolveType.FAIL
                && this.ListActionDataManager.IsFileInFolder(
                    targetList,
                    this.expressionModels.TargetFolderPath,
                    this.expressionModels.TargetFileName))
            {
                throw new Exception(string.Concat(
                        Resources.TargetFileAlreadyExistException,
                        this.expressionModels.TargetFileName,
                        Resources.TargetFileAlreadyExistException_End));
            }

            var localFilePaths = await this.GetFilePathsAsync(evaluationModels);

            // An empty result happens when every source was skipped for missing ids, for not being
            // a library, or for having no PDF items.
            if (!Utilities.IsNotNullAndHasItem(localFilePaths))
            {
                throw new Exception(ActionConstants.ACTION_ERROR_OPERATION_COULD_NOT_BE_EXECUTED);
            }

            // The returned stream is owned here and disposed in the finally block whether or not
            // the save succeeds.
            var mergedPdfFile = this.MergePdfFiles(localFilePaths);

            try
            {
                // Last cancellation point; once past it, the upload is started.
                this.CancellationToken.ThrowIfCancellationRequested();

                // save file
                var saveFileResult = this.SaveFile(targetList, mergedPdfFile);

                this.ListUploadFileOutput(
                    saveFileResult.FolderLibraryRelativeUrl,
                    saveFileResult.File);
            }
            finally
            {
                mergedPdfFile.Dispose();
            }
        }


        /// <summary>
        /// Replaces the default handling of the Sources property only. Each source becomes two
        /// evaluation entries, its list URL and its item ids, and a name is added to
        /// dataActionProps for every value, so the two lists grow in step. Example: two sources
        /// yield four values named Sources/0/..., Sources/0/..., Sources/1/..., Sources/1/.... A
        /// null Sources value yields an empty list. Every other property goes to the base
        /// implementation.
        /// </summary>
        protected override List<string> ProcessEvaluationActionDataProperties(
            BaseActionData actionData,
            PropertyInfo prop,
            JsonPropertyAttribute propAttr)
        {
            if (propAttr.PropertyName != SourcesPropertyName)
            {
                return base.ProcessEvaluationActionDataProperties(
                    actionData, prop, propAttr);
            }

            List<string> values = new List<string>();
            var sources = prop.GetValue(actionData) as List<MergePdfDocumentsSourceData>
                ?? new List<MergePdfDocumentsSourceData>();

            for (int i = 0; i < sources.Count; i++)
            {
                values.Add(this.PrepareValueAsString(sources[i].ListUrl));
                this.dataActionProps.Add(this.GetSourceEvaluationPropName(i, MergePdfDocumentsSourceData.ListUrlProperty));

                values.Add(this.PrepareValueAsString(sources[i].ListItemIds));
                this.dataActionProps.Add(this.GetSourceEvaluationPropName(i, MergePdfDocumentsSourceData.ListItemIdsProperty));
            }

            return values;
        }

        private string GetSourceEvaluationPropName(int index, string propertyName)
        {
            // Index 2 with property name P gives "Sources/2/P"; GetFilePathsAsync rebuilds the
            // same key to look up the results.
            return string.Format("{0}/{1}/{2}", SourcesPropertyName, index, propertyName);
        }

        private string GetMbInString(long bytes)
        {
            // Binary megabytes with one decimal: 57671680 bytes gives "55.0".
            return (bytes / 1024d / 1024d).ToString("0.0");
        }

        /// <summary>
        /// Walks the sources in order and returns the FileRef values of the PDF files to merge, in
        /// source order and then in item id order. Sources without ids, lists that are not document
        /// libraries, folders and non-PDF files are skipped with a warning. A dynamic URL outside
        /// the current site, a failed item load or an oversized total throws. Duplicate ids are not
        /// removed, so a file listed twice is counted and merged twice.
        /// </summary>
        private async Task<List<string>> GetFilePathsAsync(Dictionary<string, ExpressionEvaluationResult> evaluationModels)
        {
            var allPaths = new List<string>();

            // Running total across all sources, not per source.
            long totalLength = 0;

            var sources = this.ActionData.Sources ?? new List<MergePdfDocumentsSourceData>();

            var appContext = this.ExecutionContext.AppPrincialContext;

            for (int i = 0; i < sources.Count; i++)
            {
                this.CancellationToken.ThrowIfCancellationRequested();

                string listUrl = evaluationModels[this.GetSourceEvaluationPropName(i, MergePdfDocumentsSourceData.ListUrlProperty)].EvaluationResult?.ToString();
                var itemIds = this.ParseItemIds(evaluationModels[this.GetSourceEvaluationPropName(i, MergePdfDocumentsSourceData.ListItemIdsProperty)].EvaluationResult);

                if (!Utilities.IsNotNullAndHasItem(itemIds))
                {
                    this.WriteWarningToLogHistory(string.Concat(Resources.SourceSkippedNoItemIds, listUrl, Resources.SourceSkippedNotDocumentLibrary), string.Empty);
                    continue;
                }

                ListUrlType listUrlType = StringEnum.Parse(sources[i].ListUrlType, ListUrlType.NONE);

                if (listUrlType == ListUrlType.DYNAMIC && !this.IsListFromCurrentSite(listUrl))
                {
                    throw new Exception(ActionConstants.ACTION_SOURCE_LIST_FROM_CURRENT_SITE_ONLY);
                }

                var sourceList = await this.ListActionDataManager.LoadListAsync(
                    listUrl,
                    ActionConstants.ACTION_LIST_PARAM_NAME,
                    LoadListProps,
                    false);

                if (sourceList.BaseType != BaseType.DocumentLibrary)
                {
                    this.WriteWarningToLogHistory(Resources.SourceSkippedNotDocumentLibrary + listUrl + Resources.SourceSkippedNotDocumentLibrary_End, string.Empty);
                    continue;
                }

                // This only queues the item loads; the single ExecuteQueryRetryAsync below fetches
                // them all in one round trip.
                var listItems = itemIds.Select(x =>
                {
                    var sourceItem = sourceList.GetItemById(x);
                    appContext.Load(sourceItem);
                    return sourceItem;
                }).ToList();

                try
                {
                    await appContext.ExecuteQueryRetryAsync();
                }
                catch (Exception ex)
                {
                    // One failed id fails the whole batch, so the message lists every id of this
                    // source together with the list URL and the inner message.
                    throw new Exception(
                        string.Concat(
                            Resources.FileNotFoundInSite,
                            string.Join(Constants.COMMA, itemIds),
                            Resources.FileIsInLibrary,
                            listUrl,
                            Resources.ColonDelimiter,
                            ex.Message), ex);
                }

                var validListItems = new List<ListItem>();

                foreach (var listItem in listItems)
                {
                    // FileLeafRef holds the file name; its extension decides whether the item is
                    // treated as a PDF.
                    string fileName = listItem[LibraryCommonFieldNames.FileLeafRefName]?.ToString();

                    // Folders are skipped first; after that, only names whose extension equals the
                    // PDF extension, ignoring case, are kept.
                    if (listItem.FileSystemObjectType != FileSystemObjectType.File)
                    {
                        this.WriteWarningToLogHistory(string.Format(Resources.SourceSkippedItemIsNotFile, listItem.Id, fileName, listUrl), string.Empty);
                    }
                    else if (!string.Equals(Path.GetExtension(fileName), Constants.FILE_EXTENSION_PDF, StringComparison.OrdinalIgnoreCase))
                    {
                        this.WriteWarningToLogHistory(string.Format(Resources.SourceSkippedFileIsNotPdf, listItem.Id, fileName, listUrl), string.Empty);
                    }
                    else
                    {
                        // Only Length is requested for the kept files; the second query below
                        // fetches it.
                        appContext.Load(listItem.File, x => x.Length);
                        validListItems.Add(listItem);
                    }
                }

                // A source with no PDF items is skipped without issuing the second query.
                if (!Utilities.IsNotNullAndHasItem(validListItems))
                {
                    continue;
                }

                await appContext.ExecuteQueryRetryAsync();

                foreach (var file in validListItems)
                {
                    // The check follows each addition, so the error names the file that crossed
                    // the limit: 62914560 + 57671680 = 120586240 bytes exceeds 115343360 at the
                    // second file.
                    totalLength += file.File.Length;
                    if (totalLength > MaxTotalSizeBytes)
                    {
                        throw new Exception(string.Concat(
                                Resources.AmountOfSelectedFilesExceedingMaxAllowedMb, this.GetMbInString(MaxTotalSizeBytes), Resources.TotalSelectedFilesSizeIs + string.Format(Resources.TotalSelectedFilesSizeIs_Location, this.GetMbInString(totalLength), file[LibraryCommonFieldNames.FileRefName])));
                    }

                    allPaths.Add(file[LibraryCommonFieldNames.FileRefName].ToString());
                }
            }
            return allPaths;
        }

        /// <summary>
        /// Turns the evaluated ids into integers. Null gives an empty list, which the caller treats
        /// as a skipped source. Blank entries are dropped and each remaining entry is trimmed, so "
        /// 7 " gives 7, while an entry such as "7a" throws.
        /// </summary>
        private List<int> ParseItemIds(object value)
        {
            var itemIds = new List<int>();

            if (value == null)
            {
                return itemIds;
            }

            foreach (string itemIdStr in this.ParseValues(value, null).Values.Where(x => !string.IsNullOrWhiteSpace(x)))
            {
                int itemId;
                if (!int.TryParse(itemIdStr.Trim(), out itemId))
                {
                    throw new Exception(Resources.InvalidListItemId + itemIdStr + Resources.InvalidListItemId_End);
                }

                itemIds.Add(itemId);
            }

            return itemIds;
        }

        /// <summary>
        /// Copies every page of each file, in the given order, into one new document and returns it
        /// as a stream positioned at 0 for the upload. The stream is created outside the using so
        /// it outlives the PdfDocument. On any failure it is disposed before the exception is
        /// rethrown; on success the caller owns it.
        /// </summary>
        private MemoryStream MergePdfFiles(List<string> localFilePaths)
        {
            var appContext = this.ExecutionContext.AppPrincialContext;
            var fileDataProvider = new FileDataProvider(appContext);

            var outputStream = new MemoryStream();
            try
            {
                using (var outputDocument = new PdfDocument())
                {
                    foreach (string filePath in localFilePaths)
                    {
                        this.CancellationToken.ThrowIfCancellationRequested();

                        // Both streams are disposed once their pages are copied, before the next
                        // file is loaded.
                        using (var sourceStream = this.LoadFileStream(fileDataProvider, filePath))
                        using (var inputDocument = this.OpenPdfDocument(sourceStream, filePath))
                        {
                            for (int i = 0; i < inputDocument.PageCount; i++)
                            {
                                outputDocument.AddPage(inputDocument.Pages[i]);
                            }
                        }
                    }

                    // The files can all be valid PDFs and still contribute no pages; an empty
                    // document is never saved.
                    if (outputDocument.PageCount == 0)
                    {
                        throw new Exception(
                            Resources.NoValidPdfFilesAvailableToBeMergedIntoASingleFile);
                    }

                    // Passing false leaves outputStream open so it can be rewound and returned.
                    outputDocument.Save(outputStream, false);
                }

                outputStream.Position = 0;
                return outputStream;
            }
            catch
            {
                outputStream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Wraps load failures with the file path. A seekable stream is rewound and returned; any
        /// other stream is copied into a MemoryStream and then disposed, so the PDF reader always
        /// receives a seekable stream at position 0.
        /// </summary>
        private Stream LoadFileStream(FileDataProvider fileDataProvider, string filePath)
        {
            Stream fileStream;

            try
            {
                fileStream = fileDataProvider.LoadFileStream(filePath);
            }
            catch (Exception ex)
            {
                throw new Exception(
                    Resources.FileCouldNotBeRead
                    + filePath
                    + Resources.ColonDelimiter
                    + ex.Message,
                    ex);
            }

            if (fileStream.CanSeek)
            {
                fileStream.Position = 0;
                return fileStream;
            }

            using (fileStream)
            {
                var seekableStream = new MemoryStream();
                fileStream.CopyTo(seekableStream);
                seekableStream.Position = 0;
                return seekableStream;
            }
        }

        /// <summary>
        /// Import is the PdfSharp open mode that lets pages be added to another document, which
        /// MergePdfFiles does; open failures are rethrown with the file path.
        /// </summary>
        private PdfDocument OpenPdfDocument(Stream sourceStream, string filePath)
        {
            try
            {
                return PdfReader.Open(
                    sourceStream,
                    PdfDocumentOpenMode.Import);
            }
            catch (Exception ex)
            {
                throw new Exception(
                    Resources.PdfFileCouldNotBeOpened
                    + filePath
                    + Resources.ColonDelimiter
                    + ex.Message,
                    ex);
            }
        }

        /// <summary>
        /// The URL is decoded before it is compared with the current web URL.
        /// </summary>
        private bool IsListFromCurrentSite(string listRelativeUrl)
        {
            var decodedListUrl = ListActionDataManager.DecodeListUrl(listRelativeUrl);
            return ListActionDataManager.IsListUrlFromCurrentSite(decodedListUrl, this.ExecutionContext.WebUrl);
        }

        /// <summary>
        /// Trims the name, rejects null or blank, and appends the PDF extension when it is missing.
        /// "Report " becomes "Report" plus the extension, while a name that already ends in the
        /// extension, in any letter case, is kept.
        /// </summary>
        private string ValidateTargetFileName(string targetFileName)
        {
            var trimmedFileName = targetFileName?.Trim();

            if (string.IsNullOrEmpty(trimmedFileName))
            {
                throw new Exception(Resources.TargetFileNameMissing);
            }

            if (!trimmedFileName.EndsWith(Constants.FILE_EXTENSION_PDF, StringComparison.OrdinalIgnoreCase))
            {
                return trimmedFileName + Constants.FILE_EXTENSION_PDF;
            }

            return trimmedFileName;
        }

        /// <summary>
        /// Reads the name, folder and conflict behaviour from expressionModels, so it may only run
        /// after ExecuteListActionAsync has filled them; the upload is chunked.
        /// </summary>
        private SaveFileResult SaveFile(List targetList, Stream inputStream)
        {
            var saveFileData = new SaveFileData()
            {
                List = targetList,
                FileStream = inputStream,
                ConflictBehavior = this.expressionModels.ConflictBehaviour,
                FileName = this.expressionModels.TargetFileName,
                FolderPath = this.expressionModels.TargetFolderPath,
                UseChunkedUpload = true
            };

            return ListActionDataManager.SaveFileToLibrary(saveFileData);
        }

        /// <summary>
        /// Publishes the saved file's id and name, its absolute URL (host of the current web plus
        /// the server-relative URL) and its library-relative path.
        /// </summary>
        private void ListUploadFileOutput(string folderLibraryRelativeUrl, Microsoft.SharePoint.Client.File file)
        {
            ListItem currentListItem = file.ListItemAllFields;
            string fileName = file.Name;
            string fileServerRelativeUrl = file.ServerRelativeUrl;

            string hostUrl = UrlUtility.GetHostUrl(this.ExecutionContext.WebUrl);

            // LibraryRelativeUrl puts a slash in front of the folder-and-name path and then drops
            // the first character with Substring(1).
            var actionOutputs = new MergePdfDocumentsActionOutputs
            {
                ItemID = currentListItem.Id,
                FileName = fileName,
                Url = UrlUtility.CombineUrl(hostUrl, fileServerRelativeUrl),
                ServerRelativeUrl = fileServerRelativeUrl,
                LibraryRelativeUrl = UrlUtility.CombineUrl(Constants.SLASH, UrlUtility.CombineUrl(folderLibraryRelativeUrl, fileName)).Substring(1) // relative url for the library
            };

            this.SetOutput(actionOutputs);
        }
    }
}
