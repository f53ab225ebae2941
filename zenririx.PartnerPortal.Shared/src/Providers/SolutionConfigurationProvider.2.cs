/*
 * Reads and writes per-solution settings files kept in the sbSolutionStudio library, where each
 * solution has a subfolder named by its GUID holding configuration.txt and appssettings.txt. The
 * public methods build web-relative paths with GetSolutionConfigurationFolderPath and CombineUrl.
 * LoadFileContent and LoadSettings download and decode files, and SaveSettings uploads text,
 * overwriting any existing file. GetWebServerRelativeUrl turns web-relative paths into
 * server-relative ones. The folder property sb-solution-name holds a deployment name, written by
 * SaveDeploymentName and read back by GetAllSolutionFolders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using Microsoft.SharePoint.Client;
using zenririx.PartnerPortal.Shared.Managers;
using zenririx.PartnerPortal.Shared.Entities.AppsSettings;
using zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration;

namespace zenririx.PartnerPortal.Shared.Providers
{
    /// <summary>
    /// Describes one solution subfolder. GetAllSolutionFolders fills it from the folder's name, URL
    /// and sb-solution-name property.
    /// </summary>
    public class SolutionFolderRef
    {
        public Guid SolutionId { get; set; }

        public string FolderName { get; set; }

        public string ServerRelativeUrl { get; set; }

        public string DeploymentName { get; set; }
    }

    /// <summary>
    /// Holds static helpers only: every method takes the ClientContext to use, so no state is kept
    /// between calls.
    /// </summary>
    public class SolutionConfigurationProvider
    {
        //
        // Constants
        //
        public const string SBSolutionLibraryName = "sbSolutionStudio";
        public const string SBActionLinksLibraryName = "sbActionLinks";
        public const string SBListViewSearchsLibraryName = "sbListViewSearch";
        public const string SBDocumentGeneratorLibraryName = "sbDocumentGenerator";
        public const string SBSolutionAssetsLibraryName = "sbSolutionAssets";
        public const string FormsStoreLibraryName = "FormsStoreLibrary";
        public const string SBThemeDesignerLibraryName = "sbThemeDesigner";        
        [Obsolete]
        public const string SBInternalListName = "sbInternalList";
        [Obsolete]
        public const string SBInternalListNewFormJSLink = "~site/sbSolutionStudio/Scripts/zenririx.modernrtefield.js";
        public const string SolutionSettingsFileName = "configuration.txt";
        public const string AppsSettingsFileName = "appssettings.txt";

        [Obsolete]
        public const string ModernItemFormRedirectPage = "Redirect.aspx";
        [Obsolete]
        public const string ModernFormV2_InSitePages = "sbAssets/ModernForm.aspx";
        [Obsolete]
        public const string ModernForm_PageTitle = "Loading...";
        public const string ModernFormEditor_PageTitle = "Modern Form Editor";


        public const string ListPropertyName_SolutionId = "ZenririxSolutionID";

        //
        // Public Methods
        //

        public static SolutionConfiguration LoadSolutionSettings(ClientContext context, Guid solutionId)
        {
            SolutionConfiguration solutionSettings = null;

            // Load settings from corresponding location
            string configurationFilePath = CombineUrl(GetSolutionConfigurationFolderPath(solutionId), SolutionConfigurationProvider.SolutionSettingsFileName);
            string configurationContent = LoadFileContent(context, configurationFilePath);
            if (!string.IsNullOrEmpty(configurationContent))
            {
                solutionSettings = SolutionConfiguration.Deserialize(configurationContent);
                // A configuration with no id, or with the empty GUID, takes the requested solution
                // id in lowercase hyphenated form. A missing or empty file returns null.
                if (string.IsNullOrEmpty(solutionSettings.Id) || Guid.Empty == new Guid(solutionSettings.Id))
                {
                    solutionSettings.Id = solutionId.ToString("D").ToLower();
                }
            }
            return solutionSettings;
        }

        public static List<SolutionConfiguration> LoadAllSiteSolutionsSettings(ClientContext context)
        {
            List<SolutionConfiguration> allSolutions = new List<SolutionConfiguration>();
            Folder solutionStudioFolder = null;
            // Any failure opening the library, such as a web without it, is swallowed and yields
            // an empty list.
            try
            {
                // The path is built server-relative, as the web's own URL followed by the library
                // name.
                string solutionStudioUrl = CombineUrl(GetWebServerRelativeUrl(context), SolutionConfigurationProvider.SBSolutionLibraryName);
                solutionStudioFolder = context.Web.GetFolderByServerRelativeUrl(solutionStudioUrl);
                context.Load(solutionStudioFolder, l => l.Folders);
                context.ExecuteQueryRetry();
            }
            catch { solutionStudioFolder = null; }

            if (null != solutionStudioFolder)
            {
                foreach (Folder arrivedFolder in solutionStudioFolder.Folders)
                {
                    Guid arrivedGuid;
                    // Only subfolders named as GUIDs are treated as solutions. Each config file is
                    // fetched with its own request, so n solutions cost n extra round trips.
                    if (Guid.TryParse(arrivedFolder.Name, out arrivedGuid))
                    {
                        // Load config and save to the output list
                        string configurationFilePath = CombineUrl(GetSolutionConfigurationFolderPath(arrivedGuid), SolutionSettingsFileName);
                        string configurationContent = LoadFileContent(context, configurationFilePath);
                        if (!String.IsNullOrEmpty(configurationContent))
                        {
                            var config = SolutionConfiguration.Deserialize(configurationContent);
                            // Configurations without a usable id are skipped here, whereas
                            // LoadSolutionSettings fills the id in from the requested solution.
                            if (!String.IsNullOrEmpty(config.Id) && Guid.Empty != new Guid(config.Id))
                            {
                                allSolutions.Add(config);
                            }
                        }
                    }
                }
            }

            return allSolutions;
        }

        public static Microsoft.SharePoint.Client.File SaveSolutionSettings(ClientContext context, SolutionConfiguration configuration)
        {
            // Validate solution
            Guid configSolutionId;
            // The id inside the configuration decides the target folder, so it must parse as a
            // non-empty GUID before anything is written.
            if (!Guid.TryParse(configuration.Id, out configSolutionId) || Guid.Empty == configSolutionId)
            {
                throw new ArgumentException(String.Format("Solution configuration is not valid. Solution Id : {0}.", configuration.Id));
            }

            // Serialize config to content
            string configFileContent = configuration.Serialize();

            // Calculate folder location
            string configFolderRelUrl = CombineUrl(GetSolutionConfigurationFolderPath(configSolutionId), SolutionConfigurationProvider.SolutionSettingsFileName);

            // Save to sharepoint file and return file result
            return SaveSettings(context, configFileContent, configFolderRelUrl);
        }

        /// <summary>
        /// Returns null when the file is missing or empty, because LoadSettings then yields
        /// default(AppsSettings).
        /// </summary>
        public static AppsSettings LoadAppsSettings(ClientContext context, Guid solutionId)
        {
            // Calculate file location
            string fileWebRelativeUrl = CombineUrl(GetSolutionConfigurationFolderPath(solutionId), SolutionConfigurationProvider.AppsSettingsFileName);

            // Load data
            return LoadSettings<AppsSettings>(context, fileWebRelativeUrl);
        }

        public static Microsoft.SharePoint.Client.File SaveAppsSettings(ClientContext context, AppsSettings appsSettings, Guid solutionId)
        {
            // Validate solution Id
            if (Guid.Empty.Equals(solutionId))
            {
                throw new ArgumentException("Error saving apps settings. Solution Id cannot be empty.", "solutionId");
            }

            // Serialize
            string fileContent = appsSettings.Serialize();

            // Calculate folder location
            string fileName = CombineUrl(GetSolutionConfigurationFolderPath(solutionId), SolutionConfigurationProvider.AppsSettingsFileName);

            // Save
            return SaveSettings(context, fileContent, fileName);
            
        }

        /// <summary>
        /// Returns a web-relative path, sbSolutionStudio/&lt;id&gt;, with the id in the default
        /// lowercase hyphenated GUID form. The loaders prepend the web's server-relative URL
        /// themselves.
        /// </summary>
        public static string GetSolutionConfigurationFolderPath(Guid solutionId)
        {
            return CombineUrl(SolutionConfigurationProvider.SBSolutionLibraryName, solutionId.ToString());
        }

        /// <summary>
        /// Returns the server-relative form of the same folder: for a web at /sites/a it gives
        /// /sites/a/sbSolutionStudio/&lt;id&gt;.
        /// </summary>
        public static string GetSolutionConfigurationFolderServerRelativeUrl(ClientContext context, Guid solutionId)
        {
            string libSolPath = SolutionConfigurationProvider.SBSolutionLibraryName + "/" + solutionId.ToString();
            return CombineUrl(GetWebServerRelativeUrl(context), libSolPath);
        }

        public static void SaveDeploymentName(ClientContext context, Guid solutionId, string deploymentName)
        {
            // A null or empty name leaves the folder property untouched and makes no request.
            if (!string.IsNullOrEmpty(deploymentName))
            {
                Web rootWeb = context.Web;

                string solutionFolderServerRelUrl = GetSolutionConfigurationFolderServerRelativeUrl(context, solutionId);
                Folder solutionFolder = rootWeb.GetFolderByServerRelativeUrl(solutionFolderServerRelUrl);
                // The name goes into the folder's property bag, so GetAllSolutionFolders can
                // return it alongside the folder.
                solutionFolder.Properties["sb-solution-name"] = deploymentName;
                solutionFolder.Update();

                context.ExecuteQueryRetry();
            }
        }

        public static List<SolutionFolderRef> GetAllSolutionFolders(ClientContext context)
        {
            var solutionFolders = new List<SolutionFolderRef>();

            string solutionStudioUrl = CombineUrl(GetWebServerRelativeUrl(context), SolutionConfigurationProvider.SBSolutionLibraryName);
            var repositoryFolder = context.Web.GetFolderByServerRelativeUrl(solutionStudioUrl);
            // Names, URLs and property bags of all subfolders come back in one query, and the
            // Include limits the load to those fields.
            context.Load(repositoryFolder, l => l.Folders.Include(f => f.Name, f => f.ServerRelativeUrl, f => f.Properties));
            context.ExecuteQueryRetry();

            foreach (var solutionFolder in repositoryFolder.Folders)
            {
                // Non-GUID folder names are ignored. Unlike in LoadAllSiteSolutionsSettings, a
                // failure to open the library is not caught here.
                if (Guid.TryParse(solutionFolder.Name, out Guid solutionId))
                {
                    solutionFolders.Add(new SolutionFolderRef()
                    {
                        SolutionId = solutionId,
                        FolderName = solutionFolder.Name,
                        ServerRelativeUrl = solutionFolder.ServerRelativeUrl,
                        DeploymentName = (string)solutionFolder.Properties["sb-solution-name"]
                    });
                }
            }

            return solutionFolders;
        }

        //
        // Private methods
        //

        private static T LoadSettings<T>(ClientContext context, string fileWebRelUrl)
        {
            // For a reference type, default(T) is null, so an empty or missing file returns null
            // rather than an empty object.
            T settings = default(T);
            string fileContent = LoadFileContent(context, fileWebRelUrl);
            if (!string.IsNullOrEmpty(fileContent))
            {
                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                // JavaScriptSerializer rejects input above its default length limit, so the cap is
                // raised to admit large settings files.
                jsSerializer.MaxJsonLength = int.MaxValue;
                settings = jsSerializer.Deserialize<T>(fileContent);
            }
            return settings;
        }

        private static Stream LoadFileStream(ClientContext context, string fileWebRelUrl)
        {
            string oFileServerRelativeUrl = CombineUrl(GetWebServerRelativeUrl(context), fileWebRelUrl);
            Microsoft.SharePoint.Client.File oFile = context.Web.GetFileByServerRelativeUrl(oFileServerRelativeUrl);

            // The binary stream and the file metadata are requested in the same batch, so one
            // round trip fetches both.
            ClientResult<Stream> stream = oFile.OpenBinaryStream();
            context.Load(oFile);
            try
            {
                // A failed request, for example for a missing file, is ignored here. The caller
                // receives the stream value as it stands, and LoadFileContent treats a null stream
                // as no content.
                context.ExecuteQueryRetry();
            }
            catch (Exception)
            {
            }
            return stream.Value;
        }

        private static string LoadFileContent(ClientContext context, string fileWebRelUrl)
        {
            // Stays empty when no stream came back; callers test the result with IsNullOrEmpty.
            // Content is decoded as UTF-8.
            string fileContent = "";
            using (Stream stream = LoadFileStream(context, fileWebRelUrl))
            {
                if (null != stream)
                {
                    using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                    {
                        fileContent = sr.ReadToEnd();
                    }
                }
            }
            return fileContent;
        }

        private static Microsoft.SharePoint.Client.File SaveSettings(ClientContext context, string fileContent, string fileWebRelUrl)
        {
            // (0) Check parameters
            Microsoft.SharePoint.Client.File resultFile = null;
            // Splits the web-relative path at its last slash:
            // sbSolutionStudio/<id>/configuration.txt gives folder sbSolutionStudio/<id> and file
            // name configuration.txt.
            int separatorIndex = fileWebRelUrl.LastIndexOf('/');
            string settingsFolder = fileWebRelUrl.Substring(0, separatorIndex);
            string settingsFileName = fileWebRelUrl.Substring(separatorIndex + 1);
            // A path with no folder part, such as /file.txt, is rejected before any request is
            // made.
            if (string.IsNullOrEmpty(settingsFolder))
            {
                throw new ArgumentException("Settings folder should not be empty.", fileWebRelUrl);
            }
            if (string.IsNullOrEmpty(settingsFileName))
            {
                throw new ArgumentException("Settings file name should not be empty.", fileWebRelUrl);
            }

            // (1) Get Folder
            Microsoft.SharePoint.Client.Folder settingsFolderObj = context.Web.GetFolderByServerRelativeUrl(CombineUrl(GetWebServerRelativeUrl(context), settingsFolder));

            // (2) Upload content
            using (MemoryStream fileContentStream = new MemoryStream())
            {
                // Text is written as UTF-8 to match the decoding in LoadFileContent, and the
                // stream is rewound so the upload starts from the first byte.
                byte[] fileContentBytes = Encoding.UTF8.GetBytes(fileContent);
                fileContentStream.Write(fileContentBytes, 0, fileContentBytes.Length);
                fileContentStream.Seek(0, SeekOrigin.Begin);

                FileCreationInformation newFile = new FileCreationInformation();
                newFile.ContentStream = fileContentStream;
                newFile.Url = settingsFileName;
                // Overwrite replaces an existing settings file in place instead of failing because
                // it already exists.
                newFile.Overwrite = true;

                resultFile = settingsFolderObj.Files.Add(newFile);
                context.Load(resultFile);
                context.ExecuteQueryRetry();
            }

            return resultFile;
        }

        /// <summary>
        /// Joins two URL parts with one slash at the seam and turns backslashes into slashes. "a/"
        /// + "/b", "a" + "b" and "a/" + "b" all give a/b. An empty base still gets a slash, so "" +
        /// "x" gives /x, and only one duplicated slash at the seam is collapsed.
        /// </summary>
        private static string CombineUrl(string baseUrlPath, string url)
        {
            if (string.IsNullOrEmpty(baseUrlPath))
            {
                baseUrlPath = "";
            }
            else
            {
                baseUrlPath = baseUrlPath.Replace('\\', '/');
            }

            if (string.IsNullOrEmpty(url))
            {
                url = "";
            }
            else
            {
                url = url.Replace('\\', '/');
            }

            bool baseEndsWithSlash = baseUrlPath.EndsWith("/");
            bool urlStartsWithSlash = url.StartsWith("/");

            string result = "";
            if (baseEndsWithSlash && urlStartsWithSlash)
            {
                result = baseUrlPath + url.Substring(1);
            }
            else if (baseEndsWithSlash || urlStartsWithSlash)
            {
                result = baseUrlPath + url;
            }
            else
            {
                result = baseUrlPath + "/" + url;
            }

            return result;
        }

        private static string GetWebServerRelativeUrl(ClientContext context)
        {
            // The URL stays on the Web object after the first load, so later calls skip the extra
            // round trip.
            if (!context.Web.IsPropertyAvailable("ServerRelativeUrl"))
            {
                context.Load(context.Web, w => w.ServerRelativeUrl);
                context.ExecuteQueryRetry();
            }
            return context.Web.ServerRelativeUrl;
        }
    }
}
