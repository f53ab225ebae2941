using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerAPI.HttpTrigger;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace zenririx.SPApps.Common.ServerActions.Managers
{
    public class FileResolver
    {
        /// <summary>
        /// Context
        /// </summary>
        private readonly ExecutionContext _context;

        /// <summary>
        /// Collection of allowed file extensions
        /// </summary>
        private readonly HashSet<string> _allowedExtensions;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context"></param>
        /// <param name="allowedExtensions"></param>
        public FileResolver(ExecutionContext context, HashSet<string> allowedExtensions)
        {
            _context = context;
            _allowedExtensions = allowedExtensions;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context"></param>
        public FileResolver(ExecutionContext context)
        {
            _context = context;
            _allowedExtensions = null;
        }

        /// <summary>
        /// Resolve a file provided by its url
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public FileResult ResolveFile(string url)
        {
            // Stays null when the url is null or empty, so callers must check for null before
            // disposing or reading the result.
            FileResult fileResult = null;
            // Check url
            if (!string.IsNullOrEmpty(url))
            {
                fileResult = new FileResult();
                // Request-file placeholders are served from the trigger's local file storage,
                // while every other url is read from the site.
                if (HttpTriggerFilePlaceholderProvider.IsHttpTriggerFilePath(url))
                {
                    var httpTriggerDataProvider = _context.HttpTriggerDataProvider;
                    // With no trigger data provider there is no storage to resolve the placeholder
                    // against, so the whole result is null, not a partially filled one.
                    if (httpTriggerDataProvider == null)
                    {
                        return null;
                    }
                    // If we are dealing with request files download and open them from local storage
                    var fileProvider = httpTriggerDataProvider.FileProvider;
                    var fileName = HttpTriggerFilePlaceholderProvider.GetFileNameByPlaceholder(url);
                    var localPath = httpTriggerDataProvider.FileProvider.GetFilePath(fileName, _context.SolutionId, httpTriggerDataProvider.ReferenceId, httpTriggerDataProvider.RequestFilesContainerId);
                    fileResult.Stream = GetHttpTriggerStream(fileProvider, localPath);
                    fileResult.FileName = fileName;
                    fileResult.FileExtension = Path.GetExtension(fileName);
                    // The MIME type comes from the file provider here, while site files get it
                    // from the file name through MimeMapping.
                    fileResult.MimeType = fileProvider.GetMimeType(localPath);
                    // Request files have no site location, so this is empty rather than null.
                    fileResult.ServerRelativeUrl = string.Empty;
                }
                else
                {
                    var dataprovider = new FileDataProvider(_context.ClientContext);
                    // The combined url is what the site-scope check in GetStream compares against
                    // the current web.
                    var relativeUrl = CombineUrl(url, _context.WebUrl);
                    var filename = Path.GetFileName(relativeUrl);
                    fileResult.Stream = GetStream(dataprovider, relativeUrl);
                    fileResult.FileName = filename;
                    fileResult.FileExtension = Path.GetExtension(filename);
                    fileResult.ServerRelativeUrl = relativeUrl;
                    fileResult.MimeType = MimeMapping.GetMimeMapping(filename);
                }
            }
            return fileResult;
        }

        private Stream GetStream(FileDataProvider dataprovider, string serverRelativeUrl)
        {
            try
            {
                // Check if we are requested for file under allowed web context
                var webUrl = UrlUtility.GetRelativeUrl(_context.WebUrl);
                // The comparison ignores case, so a url is accepted when it lies under the current
                // web's relative url and has no parent-directory segments.
                var webPrefix = webUrl.TrimEnd('/') + "/";
                var hasParentSegment = Uri.UnescapeDataString(serverRelativeUrl).Split('/', '\\').Any(s => s.Trim() == "..");
                if (hasParentSegment || !serverRelativeUrl.StartsWith(webPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("Cannot retrieve file " + serverRelativeUrl + ". Reading files is allowed only within the site current action runs");
                }

                // Check file extension
                CheckSupportedExtension(serverRelativeUrl);

                // Get file stream
                var originalStream = dataprovider.LoadFileStream(serverRelativeUrl);
                // The source stream is disposed on return and its content is kept in a rewound
                // memory buffer, so the result stays readable after the data provider's stream
                // closes.
                using (originalStream)
                {
                    var bufferedStream = new MemoryStream();
                    originalStream.CopyTo(bufferedStream);
                    bufferedStream.Position = 0;
                    return bufferedStream;
                }
            }
            catch (Exception ex)
            {
                // Scope, extension and download failures all surface as this one wrapped
                // exception, with the original kept as the inner exception.
                throw new Exception("Error occured during getting file stream, file: " + serverRelativeUrl + ". Error message: " + ex.Message, ex);
            }
        }

        private Stream GetHttpTriggerStream(IHttpTriggerFileProvider fileProvider, string localPath)
        {
            try
            {
                // Check file extension
                CheckSupportedExtension(localPath);
                // Get file stream
                return fileProvider.DownloadFileStream(localPath);
            }
            catch (Exception ex)
            {
                // The local path is part of the message, matching the wrapping used for site
                // files.
                throw new Exception("Error occured during getting file stream, file: " + localPath + ". Error message: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// If collection of allowed extensions has been specified we need to check if extension of file 
        /// is on the list of allowed one
        /// </summary>
        /// <param name="serverRelativeUrl"></param>
        private void CheckSupportedExtension(string serverRelativeUrl)
        {
            // The extension includes the leading dot and is lowercased, so the allowed set must
            // hold entries like ".docx" in lowercase.
            var extension = Path.GetExtension(serverRelativeUrl).ToLower();
            // A null set, as left by the one-argument constructor, accepts every extension.
            if (_allowedExtensions != null && !_allowedExtensions.Contains(extension))
            {
                throw new Exception("File of type " + extension + " is not supported");
            }
        }

        /// <summary>
        /// Combine url based on its type
        /// </summary>
        /// <param name="url"></param>
        /// <param name="webUrl"></param>
        /// <returns></returns>
        private string CombineUrl(string url, string webUrl)
        {
            var result = string.Empty;
            if (!string.IsNullOrEmpty(url))
            {
                // Absolute urls keep only their path, so the host is dropped and the rest is
                // treated as server-relative.
                var uribuilder = new System.Uri(url, UriKind.RelativeOrAbsolute);
                if (uribuilder.IsAbsoluteUri)
                {
                    // Most likely we have static url of file, use it as it is
                    result = uribuilder.LocalPath;
                }
                else if (url.StartsWith(ExecutionContext.DocumentTemplatesLibraryPathPlaceHolder))
                {
                    // Template-library placeholder paths pass through unchanged and are not joined
                    // to the web url.
                    result = url;
                }
                // There may be relative url defined
                else
                {
                    // Any other relative url is taken as relative to the current web.
                    result = UrlUtility.CombineUrl(UrlUtility.GetRelativeUrl(webUrl), url);
                }
            }
            return result;
        }

        public List<string> PrepareValue(object value)
        {
            var items = new List<string>();
            if (value is string)
            {
                // Splits before each semicolon except at the start, then trims the separators and
                // drops empty entries; "a;b;;c" gives a, b, c.
                items = Regex.Split((string)value, @"(?<!^)(?=[;])")
                    .Select(x => x.Trim(';'))
                    .Where(x => !string.IsNullOrEmpty(x))
                    .ToList();
            }
            else if (value is IEnumerable<string>)
            {
                // A string is also an IEnumerable, which is why the string branch must come first.
                items = ((IEnumerable<string>)value)?.ToList();
            }
            else if (value is IEnumerable enumerable)
            {
                foreach (var item in enumerable)
                {
                    // Null elements stay in the list as null entries instead of being skipped.
                    items.Add(item?.ToString());
                }
            }
            else
            {
                // Also thrown for null, since null matches none of the type tests.
                throw new Exception(@"Cannot build file names collection because of value different than: string or array of string");
            }

            return items;
        }
    }
}
