/*
 * SharePoint-backed builder: works with a client context and a solution id, and stores script
 * resources in a Scripts folder below the solution configuration folder of the current web.
 * Downloads use plain HTTP GET against the manifest's base URL. Uploads rewrite ids in both
 * content and path, create any missing subfolders and write the file with overwrite and retries.
 * This builder reports no support for provisioning, so AdaptAddin skips the download and upload
 * path here. GenerateSPFxSolutionAddinTitle builds a title text from a product id and solution
 * name.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.SharePoint.Client;
using zenririx.PartnerPortal.Shared.Providers;
using zenririx.PartnerPortal.Shared.ServerUtilities;
using zenririx.PartnerPortal.Shared.ServerUtilities.AppPackage;

namespace zenririx.PartnerPortal.Shared.SPfx
{
    public class SPfxSolutionBuilder: SPFxSolutionBuilderBase
    {
        /// <summary>
        /// Gets the SP Client Context
        /// </summary>
        public ClientContext Context { get; }

        public Guid SolutionId { get;}

        /// <summary>
        /// False, so AdaptAddin and ProvisionScriptResourcesIfNeeded never reach the download and
        /// upload overrides on this class.
        /// </summary>
        protected override bool SupportProvisionScriptResources => false;

        public SPfxSolutionBuilder(ClientContext context, Guid solutionId, byte[] appBytes): base(appBytes)
        {
            SolutionId = solutionId;
            Context = context;
        }


        protected override string NewModuleBaseUrl
        {
            get
            {
                bool isFullUrl = false;
                // Server-relative scripts folder with a trailing slash. For a web at "/sites/a" it
                // is "/sites/a/<configuration folder path>/Scripts/".
                var newBaseUrl = $"{GetCommandActionsScriptsFolderUrl(isFullUrl).TrimEnd('/')}/";
                return newBaseUrl ;
            }
        }






        protected override string DownloadComponentScriptResourceFile(string baseUrl, string scriptFilePath)
        {
            string resContent;
            var scriptWebUrl = GetScriptDownloadUrl(baseUrl, scriptFilePath);
            try
            {
                resContent = DownloadComponentScriptResourceFileFromWeb(scriptWebUrl);
            }
            catch (Exception ex)
            {
                // Wraps any download failure with the URL that failed and keeps the original as
                // the inner exception.
                throw new Exception($"Failed to load '{scriptWebUrl}' resource." ,ex);
            }
            return resContent;
        }

      
        protected override void UploadComponentScriptResourceFile(string oldScriptFilePath, string oldScriptCode)
        {
            // Replace all ids
            var replaceMappings = BuildProductAndComponentIdsMapping();
            // Each id mapping is applied in turn to the script text and then to its path. The
            // values are lowercase GUID text of hex digits and hyphens, so XmlEncode leaves them
            // as they are.
            var scriptCode = replaceMappings.Aggregate(oldScriptCode, (current, mapping) => current.Replace(mapping.Placeholder,
                XmlUtility.XmlEncode(mapping.Value)));
            var scriptFilePath = replaceMappings.Aggregate(
                oldScriptFilePath,
                (current, mapping) =>
                    current.Replace(mapping.Placeholder,
                        XmlUtility.XmlEncode(mapping.Value)));
                    
            var scriptsFolder = EnsureScriptFilesStorageFolder();
            // Splits at the last slash: "dist/chunk.js" becomes folder "dist" and file "chunk.js",
            // while a path with no slash goes to the scripts folder root.
            var subFolderSepIndex = scriptFilePath.LastIndexOf('/');
            var subFolderPath = -1 == subFolderSepIndex ? "" : scriptFilePath.Substring(0, subFolderSepIndex);
            var scriptFileName = -1 == subFolderSepIndex ? scriptFilePath : scriptFilePath.Substring(subFolderSepIndex + 1); ;
            
            var folder = EnsureFolderByPath(scriptsFolder, subFolderPath);
            // The stream is built inside the retried action, so each attempt uploads from a fresh
            // stream positioned at 0. Overwrite replaces a file left by an earlier run.
            RetryUtility.ExecuteWithRetryOrThrowError(() =>
            {
                using (var stream = new MemoryStream())
                {
                    var scriptCodeBytes = Encoding.UTF8.GetBytes(scriptCode);
                    stream.Write(scriptCodeBytes, 0, scriptCodeBytes.Length);
                    stream.Seek(0, SeekOrigin.Begin);
                    var newFileInfo = new FileCreationInformation
                    {
                        ContentStream = stream,
                        Url = scriptFileName,
                        Overwrite = true
                    };
                    folder.Files.Add(newFileInfo);
                    Context.ExecuteQueryRetry();
                }
            });


        }

        private string GetScriptDownloadUrl(string baseUrl, string scriptFilePath)
        {
            return $"{baseUrl.TrimEnd('/')}/{scriptFilePath.TrimStart('/')}";
        }

        private string DownloadComponentScriptResourceFileFromWeb(string scriptWebUrl)
        {
            var scriptCode = "";
            var req = (HttpWebRequest)WebRequest.Create(scriptWebUrl);
            req.Method = "GET";
            using (var stream = ((HttpWebResponse)req.GetResponse()).GetResponseStream())
            {
                using (var reader = new StreamReader(stream))
                {
                    scriptCode = reader.ReadToEnd();
                }
            }

            return scriptCode;
        }

        private Folder EnsureScriptFilesStorageFolder()
        {
            // When the scripts folder is missing, it is created only below the solution
            // configuration folder. For configuration "/s/cfg" and scripts "/s/cfg/Scripts", the
            // relative part "Scripts" is created segment by segment.
            var scriptsFolderUrl = GetCommandActionsScriptsFolderUrl();
            var scriptsFolder = GetFolder(scriptsFolderUrl);
            if (null == scriptsFolder)
            {
                var solutionConfigurationFolderServerRelativeUrl = SolutionConfigurationProvider.GetSolutionConfigurationFolderServerRelativeUrl(Context, SolutionId);
                if (!scriptsFolderUrl.StartsWith(solutionConfigurationFolderServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("Folder should be inside sbSolutionStudio library");
                }
                var scriptFolderRelativePath = scriptsFolderUrl.Substring(solutionConfigurationFolderServerRelativeUrl.Length).Trim('/');
                var solutionFolder = GetFolder(solutionConfigurationFolderServerRelativeUrl);
                scriptsFolder = EnsureFolderByPath(solutionFolder, scriptFolderRelativePath);
            }
            return scriptsFolder;
        }


        private Folder EnsureFolderByPath(Folder parFolder, string folderPath)
        {
            var folder = parFolder;
            // Leading and trailing slashes are trimmed. A null or empty path returns the parent
            // folder unchanged.
            folderPath = folderPath?.Trim('/');
            if (!string.IsNullOrEmpty(folderPath))
            {
                var folderPaths = folderPath.Split('/');
                foreach (var path in folderPaths)
                {
                    folder = EnsureFolder(folder, path);
                }
            }
            return folder;
        }

        private Folder EnsureFolder(Folder parFolder, string folderName)
        {
            // Builds the child URL from the parent's ServerRelativeUrl, which is loaded because
            // the parent came from GetFolder or an earlier EnsureFolder.
            var folder = GetFolder(parFolder.ServerRelativeUrl + "/" + folderName);
            if (null == folder)
            {
                folder = parFolder.Folders.Add(folderName); ;
                Context.Load(folder);
                Context.ExecuteQueryRetry();
            }
            return folder;
        }
    

        private Folder GetFolder(string folderUrl)
        {
            var folderExists = false;
            // Any failure while loading the folder, not only a missing one, makes this return
            // null.
            var folder = Context.Web.GetFolderByServerRelativeUrl(folderUrl);
            Context.Load(folder);
            try
            {
                Context.ExecuteQueryRetry();
                folderExists = true;
            }
            catch (Exception)
            {
                folderExists = false;
            }
            if (!folderExists)
                return null;
            return folder;
        }


        /// <summary>
        /// The default gives a server-relative URL built from the web's ServerRelativeUrl; bFullUrl
        /// starts from Context.Url instead. Either way the result is the solution configuration
        /// folder path plus "/Scripts", with no trailing slash.
        /// </summary>
        private string GetCommandActionsScriptsFolderUrl(bool bFullUrl = false)
        {
            var url = "";
            if(bFullUrl)
            {
                url = Context.Url;
            } else
            {
                var webInfo = Context.Web;
                webInfo.EnsureProperty(w => w.ServerRelativeUrl);
                url = webInfo.ServerRelativeUrl;
            }

            var currentFolderUrl = $"{url.TrimEnd('/')}/{SolutionConfigurationProvider.GetSolutionConfigurationFolderPath(SolutionId)}/Scripts";
            return currentFolderUrl;
        }





        /// <summary>
        /// Builds "sbSolution_&lt;name&gt;_&lt;product id&gt;". Invalid file-name characters and
        /// then spaces become underscores, so "A/B C" gives "sbSolution_A_B_C_&lt;guid in D
        /// format&gt;".
        /// </summary>
        public static string GenerateSPFxSolutionAddinTitle(Guid productId, string solutionName)
        {
            var adaptSolutionName = solutionName;
            // Replace all invalid characters
            adaptSolutionName = ReplaceFileNameChars(adaptSolutionName, Path.GetInvalidFileNameChars(), '_');
            // Replace spaces
            adaptSolutionName = ReplaceFileNameChars(adaptSolutionName, new[] { ' '}, '_');

            return $"sbSolution_{adaptSolutionName}_{productId}";
        }

        private static string ReplaceFileNameChars(string fileName, char[] charToReplace, char replaceWithChar)
        {
            foreach (var c in charToReplace)
            {
                fileName = fileName.Replace(c, replaceWithChar);
            }
            return fileName;
        }




    }
}
