using zenririx.SPApps.Common.ServerAPI.HttpTrigger;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Web;

namespace zenririx.SPNotifications.Common.Providers
{
    /// <summary>
    /// Class for creating storing files locally in App Service.
    /// </summary>
    public class HttpTriggerLocalFileProvider : IHttpTriggerFileProvider
    {
        /// <summary>
        /// Both slash kinds are trimmed from file URLs before they are combined with the storage
        /// root.
        /// </summary>
        public static readonly char[] SEPARATOR = new char[] { '/', '\\' };
        /// <summary>
        /// Read once per process; a change to the configured path needs a restart.
        /// </summary>
        internal static readonly string storageRoot = AppConfig.HttpTriggerLocalStorageFilesPath;

        public HttpTriggerLocalFileProvider()
        {
            // Provider must make sure that the base path is created.
            EnsureDirectoryCreated(storageRoot);
        }

        /// <summary>
        /// solutionId is ignored. The path is
        /// "Reference_&lt;referenceId&gt;/Reference_&lt;containerId&gt;/&lt;fileName&gt;", relative
        /// to the storage root.
        /// </summary>
        public string GetFilePath(string fileName, Guid solutionId, Guid referenceId, Guid containerId)
        {
            // Use the url because the "local storage" doesn't use containers or solutions.
            return UrlUtility.CombineUrl(
                UrlUtility.CombineUrl(string.Format(@"Reference_{0}", referenceId), string.Format(@"Reference_{0}", containerId)), fileName);
        }

        public void DeleteFile(string fileUrl)
        {
            var path = GetRealPathFromFileName(fileUrl);
            // A missing file is silently ignored, so deleting twice is harmless.
            if (File.Exists(path))
            {
                File.Delete(path);

                // Try to remove the empty directory
                DeleteEmptyDirectoryRecursively(Path.GetDirectoryName(path));
            }
        }

        /// <inheritdoc/>
        public MemoryStream DownloadFileStream(string fileUrl)
        {
            string path = GetRealPathFromFileName(fileUrl);
            // The whole file is copied into memory so the file handle is released before
            // returning; large files use matching RAM.
            var fileStream = new MemoryStream();
            using (var reader = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                reader.CopyTo(fileStream);
            }

            // Rewinds the stream so callers read it from the start.
            fileStream.Position = 0;
            return fileStream;
        }

        /// <inheritdoc/>
        public async Task<string> UploadFileFromStreamAsync(Stream dataStream, string fileUrl, string contentType)
        {
            // Resolving the path also checks it against the storage root, so an escaping fileUrl
            // throws before any directory is created.
            string path = GetRealPathFromFileName(fileUrl);

            // Prepare the container directory
            var containerDirectory = Path.GetDirectoryName(path);
            // Nested reference and container folders are created on demand.
            EnsureDirectoryCreated(containerDirectory);

            // Upload the data from stream
            using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                await dataStream.CopyToAsync(fileStream);
            }

            // Returns the absolute disk path, not the relative URL that was passed in.
            return path;
        }

        /// <inheritdoc/>
        public string GetMimeType(string fileUrl)
        {
            // Use http method from http utilities
            return MimeMapping.GetMimeMapping(fileUrl);
        }

        /// <summary>
        /// Get the real path from path reference
        /// </summary>
        /// <param name="fileUrl">The file URL</param>
        /// <returns>Returns full path of the file.</returns>
        private string GetRealPathFromFileName(string fileUrl)
        {
            // Trim separators at the beginning and at the end of the url
            var fileNameWithoutSlashes = fileUrl.Trim(SEPARATOR);
            // If the trimmed name were rooted (for example "C:\x"), Path.Combine would drop the
            // root; the check below catches that.
            var path = Path.Combine(storageRoot, fileNameWithoutSlashes);
            // Guards against ".." segments and rooted names that would resolve outside the storage
            // folder.
            EnsurePathInsideStorageRoot(path);
            return path;
        }

        /// <summary>
        /// Make sure that the resolved path stays inside the storage root.
        /// </summary>
        /// <param name="path">The combined file path.</param>
        private static void EnsurePathInsideStorageRoot(string path)
        {
            // Adds a trailing separator, so a sibling folder such as "root2" does not pass the
            // prefix test for "root".
            var rootPath = Path.GetFullPath(string.IsNullOrEmpty(storageRoot) ? "." : storageRoot)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            // Case-insensitive, which matches Windows path handling.
            if (!fullPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The file path is outside of the storage folder.", "fileUrl");
            }
        }

        /// <summary>
        /// Method deletes the directory and its parent if the directories are empty.
        /// </summary>
        /// <param name="directory">The directory path to clear.</param>
        private void DeleteEmptyDirectoryRecursively(string directory)
        {
            // Do nothing when directory is not passed
            if (string.IsNullOrEmpty(directory) ||
                !directory.StartsWith(storageRoot, StringComparison.OrdinalIgnoreCase) ||
                directory.Equals(storageRoot.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                return;

            // Unfortunately the configuration has nested directories
            if (Directory.Exists(directory) && Directory.GetFileSystemEntries(directory).Length == 0)
            {
                // Can throw if another request adds a file between the emptiness check and the
                // delete.
                Directory.Delete(directory);

                // Self recursive call for checking the parent directory for emptiness
                DeleteEmptyDirectoryRecursively(Path.GetDirectoryName(directory));
            }
        }

        /// <summary>
        /// Create the directory if it doesn't exist
        /// </summary>
        /// <param name="directory">Directory to make sure it exists.</param>
        private void EnsureDirectoryCreated(string directory)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
    }
}
