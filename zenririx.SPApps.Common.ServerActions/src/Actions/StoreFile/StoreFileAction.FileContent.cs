using System;
using zenririx.SPApps.Common.ServerActions.Managers;

namespace zenririx.SPApps.Common.ServerActions.Actions.StoreFile
{
    // The path source of the store-file action, written from its caller (GetFileContentResult): the source is
    // a file's URL (server-relative, relative to the web, absolute, or a web-trigger file placeholder), read
    // through FileResolver; the new file takes the given name (the source's extension added when it has
    // none) or else the source's name.
    public partial class StoreFileAction
    {
        private FileContentResult GetFileContentResultFromPathType(DataResult dataResult)
        {
            using (var resolved = new FileResolver(ExecutionContext).ResolveFile(dataResult.data_source))
            {
                if (resolved == null || resolved.Stream == null)
                {
                    throw new Exception($"File {dataResult.data_source} not found.");
                }
                var fileName = string.IsNullOrEmpty(dataResult.data_filename)
                    ? resolved.FileName
                    : GetFileNameFromFolderAndName(dataResult.data_filename, resolved.FileExtension);
                var result = new FileContentResult { Stream = resolved.Stream, FileName = fileName };
                resolved.Stream = null;
                return result;
            }
        }
    }
}
