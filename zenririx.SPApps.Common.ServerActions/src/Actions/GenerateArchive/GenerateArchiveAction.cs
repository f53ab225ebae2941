/*
 * Builds a ZIP archive from selected items and saves it into a document library, then publishes
 * the saved file's ID and URLs as the action's output. Evaluated expressions supply the archive
 * name, the target library and folder, and one list URL and item-ID string per source.
 * ExecuteListActionAsync resolves those values, checks the target, and parses the sources. The
 * selected items are expanded into a flat list of entries with unique names, subject to a running
 * size limit. The files are then streamed into an in-memory ZIP that is uploaded in chunks. The
 * size counter is shared state: it is reset when entries are built and grows as each file entry is
 * added.
 */
using Newtonsoft.Json;
using zenririx.CSOM.DataProviders;
using Microsoft.SharePoint.Client;
using zenririx.PartnerPortal.Connectors.Helpers;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateArchive
{
    public partial class GenerateArchiveAction : ListAction
    {
        /// <summary>
        /// Holds the action data cast to its concrete type, so the archive-specific settings such
        /// as Sources and NameConflictBehavior can be read without casting again.
        /// </summary>
        private GenerateArchiveActionData _actionData;
        /// <summary>
        /// Running sum of the file lengths added during one BuildArchiveEntriesAsync call, which
        /// resets it to zero. AddZipEntry checks the size limit against this sum.
        /// </summary>
        private long _totalUncompressedLength;
        /// <summary>
        /// Extensions of formats that are already compressed. GetCompressionLevel stores entries
        /// with these extensions without compression. Matching ignores case, so ".JPG" and ".jpg"
        /// are treated the same.
        /// </summary>
        private static readonly HashSet<string> NonCompressibleExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".jpg",
            ".jpeg",
            ".png",
            ".gif",
            ".bmp",
            ".tif",
            ".tiff",
            ".webp",
            ".avif",
            ".zip",
            ".gz",
            ".tgz",
            ".mp4",
            ".m4v",
            ".mov",
            ".avi",
            ".mkv",
            ".webm",
            ".wmv",
            ".mp3",
            ".m4a",
            ".aac",
            ".ogg",
            ".wav",
            ".flac",
            ".pdf",
            ".docx",
            ".docm",
            ".dotx",
            ".dotm",
            ".xlsx",
            ".xlsm",
            ".xltx",
            ".xltm",
            ".pptx",
            ".pptm",
            ".potx",
            ".potm",
            ".ppsx",
            ".ppsm",
            ".onenote",
            ".rar",
            ".7z"
        };

        public GenerateArchiveAction(GenerateArchiveActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
            // The token is kept so that work can stop between file copies and again just before
            // the upload.
            CancellationToken = runnerData.CancellationToken;
        }

        protected GenerateArchiveActionData ActionData
        {
            get { return _actionData; }
            set { _actionData = value; }
        }

        protected override List<string> ProcessEvaluationActionDataProperties(BaseActionData actionData, PropertyInfo prop, JsonPropertyAttribute propAttr)
        {
            // Every property except Sources goes to the base handling. If the attribute has no
            // explicit name, a new attribute carrying the CLR property name is passed instead, so
            // the base always receives a name.
            if ((propAttr.PropertyName ?? prop.Name) != "Sources")
            {
                return base.ProcessEvaluationActionDataProperties(actionData, prop, propAttr.PropertyName != null ? propAttr : new JsonPropertyAttribute(prop.Name));
            }

            // Each source adds two keys and two values in the same order, so the i-th value lines
            // up with the i-th key. For example, key "Sources[1].ListUrl" pairs with the second
            // source's ListUrl. ParseSources later reads the results back by these same key
            // strings.
            var evalProps = new List<string>();
            var sourceProps = ((GenerateArchiveActionData)actionData).Sources ?? new List<GenerateArchiveSourceProps>();
            for (int i = 0; i < sourceProps.Count; i++)
            {
                dataActionProps.Add(string.Format("{0}[{1}].ListUrl", "Sources", i));
                evalProps.Add(PrepareValueAsString(sourceProps[i].ListUrl));

                dataActionProps.Add(string.Format("{0}[{1}].ListItemIds", "Sources", i));
                evalProps.Add(PrepareValueAsString(sourceProps[i].ListItemIds));
            }

            return evalProps;
        }

        protected override async Task ExecuteListActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var evaluationResultModel = GetEvaluationResultModel(evaluationResults);

            // An empty or whitespace name throws here, before any list is loaded.
            var archiveFileName = NormalizeArchiveFileName(evaluationResultModel["ArchiveFileName"].EvaluationResult?.ToString());
            var nameConflictBehavior = (ESaveFileConflictResolveType)ActionData.NameConflictBehavior;

            var targetListUrl = ListActionDataManager.DecodeListUrl(evaluationResultModel["TargetListUrl"].EvaluationResult?.ToString());
            if (string.IsNullOrEmpty(targetListUrl))
            {
                throw new Exception("Failed to obtain target location address for archive file.");
            }

            // Only a list URL marked as dynamic must belong to the current site. Other URL types
            // are not checked here.
            ValidateDynamicListUrl(targetListUrl, ActionData.TargetListUrlType, "Permission for dynamic target list.");

            var targetFolderServerRelativeUrl = evaluationResultModel["TargetFolder"].EvaluationResult?.ToString();
            // A blank folder value falls back to "/", which stands for the library root.
            if (string.IsNullOrWhiteSpace(targetFolderServerRelativeUrl))
            {
                targetFolderServerRelativeUrl = "/";
            }

            var targetList = await LoadGenerationListAsync(targetListUrl);

            // In FAIL mode the conflict is detected before any source is read, so an existing file
            // stops the action without downloading anything. The other modes are passed on to
            // SaveFileToLibrary.
            if (nameConflictBehavior == ESaveFileConflictResolveType.FAIL && ListActionDataManager.IsFileInFolder(targetList, targetFolderServerRelativeUrl, archiveFileName))
            {
                throw new Exception($@"File conflict when saving archive file '{archiveFileName}'.");
            }

            var sources = ParseSources(evaluationResultModel);
            var sourceEntries = new List<GenerateArchiveSourceItem>();
            foreach (var source in sources)
            {
                sourceEntries.AddRange(await LoadSourceItemsAsync(source));
            }

            // The flag is true only when exactly one item ID is requested across all sources. In
            // that case a selected folder gets no directory entry of its own, and its contents sit
            // at the root of the ZIP. With two or more IDs, each folder becomes a "Name/"
            // directory.
            var rootFolderName = sources.Sum(item => item.ItemIds.Count) == 1;
            var entries = await BuildArchiveEntriesAsync(sourceEntries, rootFolderName);
            // Directory entries alone do not make a usable archive. At least one entry must point
            // to a file.
            if (!entries.Any(entry => !entry.IsDirectory))
            {
                throw new Exception("No files are available to archive.");
            }

            // The stream holds the whole archive in memory. The using block disposes it after the
            // upload, whether the upload succeeds or throws.
            using (var zipArchiveStream = CreateArchiveStream(entries))
            {
                CancellationToken.ThrowIfCancellationRequested();
                var saveFileData = new SaveFileData
                {
                    List = targetList,
                    FolderPath = targetFolderServerRelativeUrl,
                    FileName = archiveFileName,
                    FileStream = zipArchiveStream,
                    ConflictBehavior = nameConflictBehavior,
                    UseChunkedUpload = true
                };

                var saveFileResult = ListActionDataManager.SaveFileToLibrary(saveFileData);
                var file = saveFileResult.File;
                var hostUrl = UrlUtility.GetHostUrl(ExecutionContext.WebUrl);

                SetOutput(new TransferActionCommon.TransferActionOutputs
                {
                    ItemID = file.ListItemAllFields.Id,
                    Url = UrlUtility.CombineUrl(hostUrl, file.ServerRelativeUrl),
                    ServerRelativeUrl = file.ServerRelativeUrl,
                    LibraryRelativeUrl = UrlUtility.CombineUrl("/", UrlUtility.CombineUrl(saveFileResult.FolderLibraryRelativeUrl, file.Name)).Substring(1)
                });
            }
        }

        private async Task<List>LoadGenerationListAsync(string listUrl)
        {
            // Loads the list and rejects anything that is not a document library, because the
            // archive has to be saved as a file.
            var list = await ListActionDataManager.LoadListAsync(listUrl, Constants.STR_EMPTY, LoadListProps, false);
            if (list.BaseType != BaseType.DocumentLibrary)
            {
                throw new Exception($"The target \"{listUrl}\" is not a document library.");
            }

            return list;
        }

        private List<GenerateArchiveSourceData> ParseSources(Dictionary<string, ExpressionEvaluationResult> evaluationResultModel)
        {
            // A null Sources value is treated like an empty list, so both cases throw the same
            // "required" error.
            var sourcesProps = ActionData.Sources ?? new List<GenerateArchiveSourceProps>();
            if (!ObjectUtility.IsListNotEmpty(sourcesProps))
            {
                throw new Exception("At least one generation item is required.");
            }

            var sources = new List<GenerateArchiveSourceData>();
            for (int i = 0; i < sourcesProps.Count; i++)
            {
                // The key must match the one built in ProcessEvaluationActionDataProperties, since
                // the same index i links the evaluated value to its source.
                var listUrl = ListActionDataManager.DecodeListUrl(evaluationResultModel[string.Format("{0}[{1}].ListUrl", "Sources", i)].EvaluationResult?.ToString());
                if (string.IsNullOrEmpty(listUrl))
                {
                    throw new Exception("At least one generation item is required.");
                }

                ValidateDynamicListUrl(listUrl, sourcesProps[i].ListUrlType, "Item generation");

                sources.Add(new GenerateArchiveSourceData
                {
                    ListUrl = listUrl,
                    ItemIds = ParseItemIds(evaluationResultModel[string.Format("{0}[{1}].ListItemIds", "Sources", i)].EvaluationResult)
                });
            }

            return sources;
        }

        private void ValidateDynamicListUrl(string listUrl, string listUrlType, string propertyName)
        {
            // A missing or unrecognised type string parses to NONE, which skips the site check.
            var type = StringEnum.Parse(listUrlType, ListUrlType.NONE);
            if (type == ListUrlType.DYNAMIC && !ListActionDataManager.IsListUrlFromCurrentSite(listUrl, ExecutionContext.WebUrl))
            {
                throw new Exception($"{propertyName} '{listUrl}' is not from the current site.");
            }
        }

        private List<int> ParseItemIds(object itemIdsEvalResult)
        {
            var itemIds = new List<int>();
            // A null evaluation result gives an empty ID list rather than an error.
            if (itemIdsEvalResult == null)
            {
                return itemIds;
            }

            // Blank values are skipped and surrounding whitespace is trimmed. For example, " 5"
            // becomes 5, while "5a" throws and names the offending value.
            foreach (var idString in ParseValues(itemIdsEvalResult).Values.Where(item => !string.IsNullOrWhiteSpace(item)))
            {
                if (!int.TryParse(idString.Trim(), out var itemId))
                {
                    throw new Exception($"'{idString}' is not a valid item ID.");
                }

                itemIds.Add(itemId);
            }

            return itemIds;
        }

        private async Task<List<GenerateArchiveEntry>> BuildArchiveEntriesAsync(List<GenerateArchiveSourceItem> sourceItems, bool rootItemsIsDirectory)
        {
            // The counter is reset so that the size limit applies to this archive only.
            _totalUncompressedLength = 0L;
            var entries = new List<GenerateArchiveEntry>();
            // Names are compared case-insensitively because two ZIP entries that differ only in
            // case could overwrite each other when extracted on many file systems.
            var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in sourceItems)
            {
                if (item.IsFolder)
                {
                    // With an empty prefix, the folder's contents are collected directly at the
                    // archive root.
                    var entryName = string.Empty;
                    if (!rootItemsIsDirectory)
                    {
                        // The folder name is made unique among the top-level names, and the
                        // trailing "/" marks the entry as a ZIP directory.
                        entryName = GetUniqueEntryName(item.Name, usedNames) + "/";
                        entries.Add(new GenerateArchiveEntry { EntryName = entryName });
                    }

                    var folder = ExecutionContext.AppPrincialContext.Web.GetFolderByServerRelativePath(ResourcePath.FromDecodedUrl(item.ServerRelativeUrl));
                    await CollectFolderEntriesAsync(folder, entryName, entries);
                }
                else
                {
                    AddZipEntry(entries, GetUniqueEntryName(item.Name, usedNames), item.ServerRelativeUrl, item.Length);
                }
            }

            return entries;
        }

        /// <summary>
        /// The error is recognised by its server type name, matching either the System.IO or the
        /// SharePoint client FileNotFoundException.
        /// </summary>
        private static bool IsFileNotFoundException(ServerException exception)
        {
            return exception.ServerErrorTypeName == "System.IO.FileNotFoundException" ||
                   exception.ServerErrorTypeName == "Microsoft.SharePoint.Client.FileNotFoundException";
        }

        private void AddZipEntry(List<GenerateArchiveEntry> entries, string entryName, string serverRelativeUrl, long length)
        {
            // The limit is checked after adding each file's length, so the file that pushes the
            // total over the threshold is the one that throws. Files already counted stay in the
            // list.
            _totalUncompressedLength += length;
            if (_totalUncompressedLength > 110L * 1024L * 1024L)
            {
                throw new Exception($"The archive content exceeds the maximum allowed size: {FormatBytesToMegabytes(100L * 1024L * 1024L)} MB, uncompressed {FormatBytesToMegabytes(_totalUncompressedLength)} MB.");
            }

            entries.Add(new GenerateArchiveEntry
            {
                EntryName = entryName,
                ServerRelativeUrl = serverRelativeUrl,
                Length = length
            });
        }

        private Stream CreateArchiveStream(List<GenerateArchiveEntry> entries)
        {
            var dataProvider = new FileDataProvider(ExecutionContext.AppPrincialContext);
            // A MemoryStream is used so that the finished archive can be rewound and handed to the
            // upload as a single stream.
            var archiveStream = new MemoryStream();

            try
            {
                var fileCount = 0;
                // leaveOpen keeps the MemoryStream usable after the ZipArchive is disposed.
                // Disposing the ZipArchive writes the central directory, so it must happen before
                // the stream is rewound.
                using (var zipArchive = new ZipArchive(archiveStream, ZipArchiveMode.Create, leaveOpen: true))
                {
                    foreach (var entry in entries)
                    {
                        if (entry.IsDirectory)
                        {
                            // Directory entries have no content. Creating the name ending in "/"
                            // is enough.
                            zipArchive.CreateEntry(entry.EntryName);
                            continue;
                        }

                        CancellationToken.ThrowIfCancellationRequested();
                        Stream sourceStream;
                        try
                        {
                            sourceStream = dataProvider.LoadFileStream(entry.ServerRelativeUrl, true);
                        }
                        catch (ServerException exception) when (IsFileNotFoundException(exception))
                        {
                            WriteWarningToLogHistory($"File not found: {entry.ServerRelativeUrl}", string.Empty);
                            continue;
                        }
                        catch (Exception exception)
                        {
                            throw new Exception($"Failed to load file {entry.ServerRelativeUrl}: {exception.Message}", exception);
                        }

                        using (sourceStream)
                        using (var targetStream = zipArchive.CreateEntry(entry.EntryName, GetCompressionLevel(entry.EntryName)).Open())
                        {
                            sourceStream.CopyTo(targetStream);
                        }

                        fileCount++;
                    }
                }

                // The count covers only files actually copied. If every file was skipped as
                // missing, the archive would hold no files even though entries passed the earlier
                // check.
                if (fileCount == 0)
                {
                    throw new Exception("No files are available to archive.");
                }

                // The stream is rewound so the upload reads from the first byte.
                archiveStream.Position = 0L;
                return archiveStream;
            }
            catch
            {
                // On any failure the buffer is released here, because the caller never receives
                // the stream.
                archiveStream.Dispose();
                throw;
            }
        }

        private static CompressionLevel GetCompressionLevel(string fileName)
        {
            // The extension is taken from the entry name, so an entry renamed "photo_2.jpg" is
            // still stored uncompressed.
            var extension = Path.GetExtension(fileName);
            return NonCompressibleExtensions.Contains(extension)
                ? CompressionLevel.NoCompression
                : CompressionLevel.Optimal;
        }

        private string NormalizeArchiveFileName(string archiveFileName)
        {
            archiveFileName = archiveFileName?.Trim();
            if (string.IsNullOrEmpty(archiveFileName))
            {
                throw new Exception("Archive file name must be specified.");
            }

            // The check ignores case. For example, "Report" becomes "Report.zip", while
            // "Report.ZIP" is left as it is.
            if (!archiveFileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                archiveFileName += ".zip";
            }

            return archiveFileName;
        }

        private string GetUniqueEntryName(string fileName, HashSet<string> usedNames)
        {
            // The suffix is placed before the extension, starting at 2. For example, a second
            // "report.pdf" becomes "report_2.pdf" and a third becomes "report_3.pdf". The chosen
            // name is recorded so later calls avoid it too.
            var uniqueName = fileName;
            var baseName = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            var index = 2;
            while (usedNames.Contains(uniqueName))
            {
                uniqueName = $"{baseName}_{index}{extension}";
                index++;
            }

            usedNames.Add(uniqueName);
            return uniqueName;
        }

        private static string FormatBytesToMegabytes(long bytes)
        {
            // Divides by 1024 twice and keeps up to two decimals. For example, 1572864 bytes
            // formats as "1.5".
            return (bytes / 1024d / 1024d).ToString("0.##");
        }
    }
}
