using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateArchive
{
    /// <summary>
    /// The loading half of the generate-archive action (not in the first commit): the selected items of
    /// each source library, and the files and sub folders under a selected folder.
    /// </summary>
    public partial class GenerateArchiveAction
    {
        /// <summary>The run's cancellation token (set by the constructor from the runner data).</summary>
        private CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// The selected items of one source, in the order of their ids: each a file (with its length) or
        /// a folder. The source must be a document library; an id the library lacks fails the action.
        /// </summary>
        private async Task<List<GenerateArchiveSourceItem>> LoadSourceItemsAsync(GenerateArchiveSourceData source)
        {
            var list = await LoadGenerationListAsync(source.ListUrl);
            var ctx = (ClientContext)list.Context;
            var items = source.ItemIds.Select(id => list.GetItemById(id)).ToList();
            foreach (var listItem in items)
            {
                ctx.Load(listItem, i => i.Id, i => i.FileSystemObjectType, i => i["FileRef"], i => i["FileLeafRef"]);
            }
            await ctx.ExecuteQueryRetryAsync();

            var files = items.Where(i => i.FileSystemObjectType != FileSystemObjectType.Folder).Select(i => i.File).ToList();
            foreach (var file in files)
            {
                ctx.Load(file, f => f.Length);
            }
            if (files.Count > 0)
            {
                await ctx.ExecuteQueryRetryAsync();
            }

            return items.Select(i => new GenerateArchiveSourceItem
            {
                IsFolder = i.FileSystemObjectType == FileSystemObjectType.Folder,
                Name = i["FileLeafRef"]?.ToString(),
                ServerRelativeUrl = i["FileRef"]?.ToString(),
                Length = i.FileSystemObjectType == FileSystemObjectType.Folder ? 0L : i.File.Length
            }).ToList();
        }

        /// <summary>
        /// Adds the files of the folder under the entry prefix (a folder entry name ending in "/", or
        /// empty for the archive root), then each sub folder as a directory entry and its content,
        /// recursively. The library's hidden "Forms" folder is left out.
        /// </summary>
        private async Task CollectFolderEntriesAsync(Folder folder, string entryPrefix, List<GenerateArchiveEntry> entries)
        {
            CancellationToken.ThrowIfCancellationRequested();
            var ctx = (ClientContext)folder.Context;
            ctx.Load(folder.Files, fs => fs.Include(f => f.Name, f => f.ServerRelativeUrl, f => f.Length));
            ctx.Load(folder.Folders, fs => fs.Include(f => f.Name, f => f.ServerRelativeUrl));
            await ctx.ExecuteQueryRetryAsync();

            foreach (var file in folder.Files)
            {
                AddZipEntry(entries, entryPrefix + file.Name, file.ServerRelativeUrl, file.Length);
            }

            foreach (var subFolder in folder.Folders.Where(f => !string.Equals(f.Name, "Forms", StringComparison.OrdinalIgnoreCase)))
            {
                var entryName = entryPrefix + subFolder.Name + "/";
                entries.Add(new GenerateArchiveEntry { EntryName = entryName });
                await CollectFolderEntriesAsync(subFolder, entryName, entries);
            }
        }
    }
}
