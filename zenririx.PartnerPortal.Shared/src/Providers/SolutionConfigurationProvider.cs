using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration;
using zenririx.PartnerPortal.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using File = Microsoft.SharePoint.Client.File;
using zenririx.PartnerPortal.Shared.Entities.AppsSettings;
using System.Web.Script.Serialization;

namespace zenririx.PartnerPortal.Shared.Providers
{
    /// <summary>
    /// Static helpers for the per-solution settings files kept under sbSolutionStudio/&lt;solution
    /// id&gt; in the current web. Paths passed between helpers are web-relative and become
    /// server-relative only right before a CSOM call.
    /// </summary>
    public class SolutionConfigurationProvider
    {
        /// <summary>
        /// This is the name of the document library that Solution Studio uses to store all the user content it generates
        /// </summary>
        public const string SBSolutionLibraryName = "sbSolutionStudio";

        /// <summary>
        /// This is the name of the document library that ActionLinks studio app uses to store all the user content it generates
        /// </summary>
        public const string SBActionLinksLibraryName = "sbActionLinks";

        /// <summary>
        /// This is the name of the document library that List ViewSearch studio app uses to store all the user content it generates
        /// </summary>
        public const string SBListViewSearchsLibraryName = "sbListViewSearch";

        /// <summary>
        /// This is the name of the document library that Document Generator studio app uses to store all the user content it generates
        /// </summary>
        public const string SBDocumentGeneratorLibraryName = "sbDocumentGenerator";

        /// <summary>
        /// This is the name of the document library that Solution Assets studio app uses to store all the user content it generates
        /// </summary>
        public const string SBSolutionAssetsLibraryName = "sbSolutionAssets";

        /// <summary>
        /// This is the name of the document library that the Forms Store uses to store all the user content it generates
        /// </summary>
        public const string FormsStoreLibraryName = "FormsStoreLibrary";

        /// <summary>
        /// This is the name of the document library that ThemeDesigner studio app uses to store all the user content it generates
        /// </summary>
        public const string SBThemeDesignerLibraryName = "sbThemeDesigner";

        /// <summary>
        /// This is the name of the internal hidden list created in the solution site to dump config items, and also store the Modern form JSON contents
        /// </summary>
        [Obsolete("This is no longer supported. We are now using a file system to store all the internal configurations.")]
        public const string SBInternalListName = "sbInternalList";

        /// <summary>
        /// This is the name of the OOTB js to use for the list custom new form page
        /// </summary>
        [Obsolete("This setting is obsolete and not used, Save the JS html fragment in AppsSettings.txt file")]
        public const string SBInternalListNewFormJSLink = "~site/sbSolutionStudio/Scripts/zenririx.modernrtefield.js";

        /// <summary>
        /// Solution configuration settings file name
        /// </summary>
        public const string SolutionSettingsFileName = "configuration.txt";

        /// <summary>
        /// Contextual Apps Settings file name. This is needed to have backwards-compatibility with old addins
        /// which loads JS addins using jslink in web part on each page of the site.
        /// </summary>
        public const string AppsSettingsFileName = "appssettings.txt";

        /// <summary>
        /// List item redirect page name used in case list does not have custom JS new form page.
        /// </summary>
        [Obsolete("This page is removed from the solution and we are no longer using redirect to ste solution, Modern form is now part of the solution.")]
        public const string ModernItemFormRedirectPage = "Redirect.aspx";

        /// <summary>
        /// List item modern form page used to create/edit/display item fields using new modern form.
        /// </summary>
        [Obsolete("This page is removed from the solution and we are no longer using redirect to site solution, Modern form is now part of the solution.")]
        public const string ModernFormV2_InSitePages = "sbAssets/ModernForm.aspx";

        /// <summary>
        /// Modern Form title used on a modern form page
        /// </summary>
        [Obsolete("This is in use in ModernRtc page, we need to renew the modern form html in solution studio and remove this ref.")]
        public const string ModernForm_PageTitle = "Loading...";

        /// <summary>
        /// Modern Form Editor title used on a modern form page
        /// </summary>
        public const string ModernFormEditor_PageTitle = "Modern Form Editor";

        /// <summary>
        /// Solution configuration setting list property ZenririxSolutionID name inside the list.
        /// </summary>
        /// <value>The name of the list property_ solution identifier.</value>
        /// <remarks> Started in version : 2.2.0</remarks>
        /// <remarks> valid for : All</remarks>
        public const string ListPropertyName_SolutionId = "ZenririxSolutionID"; 

        /// <summary>
        /// Loads the solution settings.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="solutionId">The solution identifier.</param>
        /// <returns></returns>
        public static SolutionConfiguration LoadSolutionSettings(ClientContext context, Guid solutionId)
        {
            // Stays null when the settings file is missing or empty, so callers must handle a null
            // result.
            SolutionConfiguration solutionConfiguration = null;

            var settingsFileUrl = CombineUrl(GetSolutionConfigurationFolderPath(solutionId), SolutionSettingsFileName);

            var settingsText = LoadFileContent(context, settingsFileUrl);
            
            // load settings from settingsText
            if (!string.IsNullOrEmpty(settingsText))
            {
                // A stored Id that is empty or Guid.Empty is replaced by the folder's id. A
                // non-empty Id that is not GUID text makes new Guid throw FormatException.
                solutionConfiguration = SolutionConfiguration.Deserialize(settingsText);

                // if solution ID is still not fixed, fix it
                if (string.IsNullOrEmpty(solutionConfiguration.Id) || Guid.Empty == new Guid(solutionConfiguration.Id))
                {
                    // Lowercase "D" format, e.g. 12345678-1234-1234-1234-123456789012, the same
                    // form the folder name uses. Only the returned object changes; the file is not
                    // rewritten here.
                    solutionConfiguration.Id = solutionId.ToString("D").ToLower();
                }
            }

            return solutionConfiguration;
        }

        public static List<SolutionConfiguration> LoadAllSiteSolutionsSettings(ClientContext context)
        {
            var solutions = new List<SolutionConfiguration>();
            Folder studioFolder = null;

            try
            {
                // fetch list of all solutions in this site 
                var siteSolutionsFolderRelUrl = CombineUrl(GetWebServerRelativeUrl(context), SBSolutionLibraryName);
                studioFolder = context.Web.GetFolderByServerRelativeUrl(siteSolutionsFolderRelUrl);
                context.Load(studioFolder, l => l.Folders);
                context.ExecuteQueryRetry();
            }
            catch
            {
                studioFolder = null;
            }

            if (studioFolder != null)
            {
                foreach (var solutionFolder in studioFolder.Folders)
                {
                    // Only folders named as a GUID are treated as solutions; other folders in the
                    // library are ignored.
                    if (Guid.TryParse(solutionFolder.Name, out var guid))
                    {
                        var settingsFileUrl = CombineUrl(GetSolutionConfigurationFolderPath(guid), SolutionSettingsFileName);

                        var settingsText = LoadFileContent(context, settingsFileUrl);

                        // load settings from settingsText
                        if (!string.IsNullOrEmpty(settingsText))
                        {
                            var solutionConfiguration = SolutionConfiguration.Deserialize(settingsText);

                            // Unlike LoadSolutionSettings, entries with an empty or Guid.Empty Id
                            // are dropped rather than repaired from the folder name. A non-GUID Id
                            // still throws here.
                            if (!string.IsNullOrEmpty(solutionConfiguration.Id) && Guid.Empty != new Guid(solutionConfiguration.Id))
                            { 
                                solutions.Add(solutionConfiguration);
                            }
                        }
                    }
                }
            }

            return solutions;
        }

        /// <summary>
        /// Saves the solution settings.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        public static File SaveSolutionSettings(ClientContext context, SolutionConfiguration configuration)
        {
            // The target folder is derived from configuration.Id, so the Id decides which
            // solution's file is overwritten. It must be non-empty GUID text.
            if (!Guid.TryParse(configuration.Id, out var solutionId)
                || Guid.Empty.Equals(solutionId))
            {
                throw new ArgumentException(string.Format("Solution configuration is not valid. Solution Id : {0}.", configuration.Id));
            }
            else
            {
                var settingsText = configuration.Serialize();
                var settingsFileUrl = CombineUrl(GetSolutionConfigurationFolderPath(solutionId), SolutionSettingsFileName);

                return SaveSettings(context, settingsText, settingsFileUrl);
            }
        }

        /// <summary>
        /// Loads the apps settings.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="solutionId">The solution identifier.</param>
        /// <returns></returns>
        public static AppsSettings LoadAppsSettings(ClientContext context, Guid solutionId)
        {
            var settingsFileUrl = CombineUrl(GetSolutionConfigurationFolderPath(solutionId), AppsSettingsFileName);

            return LoadSettings<AppsSettings>(context, settingsFileUrl);
        }

        /// <summary>
        /// Saves the apps settings.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="appsSettings">The apps settings.</param>
        /// <param name="solutionId">The solution identifier.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Error saving apps settings. Solution Id cannot be empty. - solutionId</exception>
        public static File SaveAppsSettings(ClientContext context, AppsSettings appsSettings, Guid solutionId)
        {
            // Rejected so apps settings never land in a folder named by the empty GUID.
            if (Guid.Empty.Equals(solutionId))
            {
                throw new ArgumentException("Error saving apps settings. Solution Id cannot be empty.", nameof(solutionId));
            }

            var settingsText = appsSettings.Serialize();
            var settingsFileUrl = CombineUrl(GetSolutionConfigurationFolderPath(solutionId), AppsSettingsFileName);

            return SaveSettings(context, settingsText, settingsFileUrl);
        }

        /// <summary>
        /// Gets the solution configuration path for given solution id.
        /// </summary>
        /// <param name="solutionId">The solution identifier.</param>
        /// <returns></returns>
        public static string GetSolutionConfigurationFolderPath(Guid solutionId)
        {
            // Web-relative, without a leading slash, e.g.
            // "sbSolutionStudio/12345678-1234-1234-1234-123456789012". Guid.ToString() gives the
            // lowercase "D" format.
            return CombineUrl(SBSolutionLibraryName, solutionId.ToString());
        }

        /// <summary>
        /// Gets the solution configuration server relative URL. (for instance : "/sites/demo/sbSolutionStudio/12345678-1234-1234-1234-123456789012")
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="solutionId">The solution identifier.</param>
        /// <returns></returns>
        public static string GetSolutionConfigurationFolderServerRelativeUrl(ClientContext context, Guid solutionId)
        {
            var solutionFolder = CombineUrl(SBSolutionLibraryName, solutionId.ToString());
            // On a root web ServerRelativeUrl is "/", which gives "/sbSolutionStudio/<id>".
            return CombineUrl(GetWebServerRelativeUrl(context), solutionFolder);
        }

        /// <summary>
        /// Saves the deployment name as a property of the solution folder.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="solutionId">The solution identifier.</param>
        /// <param name="deploymentName">Name of the deployment.</param>
        public static void SaveDeploymentName(ClientContext context, Guid solutionId, string deploymentName)
        {
            // A null or empty name is ignored without error.
            if (!string.IsNullOrEmpty(deploymentName))
            {
                var site = context.Web;

                var siteSolutionsFolder = GetSolutionConfigurationFolderServerRelativeUrl(context, solutionId);
                var studioFolder = site.GetFolderByServerRelativeUrl(siteSolutionsFolder);
                // Stored in the folder's property bag under "sb-solution-name". The folder must
                // already exist or ExecuteQueryRetry fails.
                studioFolder.Properties["sb-solution-name"] = deploymentName;
                studioFolder.Update();
                context.ExecuteQueryRetry();
            }
        }

        #region Load/save internal solution designer settings - Current user.

        /// <summary>
        /// Loads settings of type T from the given file.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="fileWebRelUrl">The file web relative url.</param>
        /// <returns></returns>
        private static T LoadSettings<T>(ClientContext context, string fileWebRelUrl)
        {
            // Returns default(T), which is null for the settings classes, when the file is missing
            // or empty.
            var result = default(T);

            var fileContent = LoadFileContent(context, fileWebRelUrl);

            if (!string.IsNullOrEmpty(fileContent))
            {
                // JavaScriptSerializer rejects input longer than its default MaxJsonLength of
                // 2,097,152 characters. Raising the limit lets large settings files load.
                var serializer = new JavaScriptSerializer()
                {
                    MaxJsonLength = Int32.MaxValue
                };

                result = serializer.Deserialize<T>(fileContent);
            }

            return result;
        }

        /// <summary>
        /// Loads the file stream.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="fileWebRelUrl">The file web relative url.</param>
        /// <returns></returns>
        private static Stream LoadFileStream(ClientContext context, string fileWebRelUrl)
        {
            // fileWebRelUrl is relative to the current web and is made server-relative here.
            var fileServerRelUrl = CombineUrl(GetWebServerRelativeUrl(context), fileWebRelUrl);
            var settingsFile = context.Web.GetFileByServerRelativeUrl(fileServerRelUrl);

            // OpenBinaryStream only queues the download. The stream value is filled in by the
            // ExecuteQueryRetry below.
            var settingsStream = settingsFile.OpenBinaryStream();
            context.Load(settingsFile);

            // Errors, such as a missing file, are not rethrown. The caller gets whatever the
            // stream result holds, and LoadFileContent treats null as no content.
            try
            {
                context.ExecuteQueryRetry();
            }
            catch (Exception)
            {

            }

            return settingsStream.Value;
        }

        /// <summary>
        /// Loads the content of the file.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="fileWebRelUrl">The file web relative url.</param>
        /// <returns></returns>
        private static string LoadFileContent(ClientContext context, string fileWebRelUrl)
        {
            string result = "";

            using (var stream = LoadFileStream(context, fileWebRelUrl))
            {
                // A null stream yields "", so callers need to check only IsNullOrEmpty.
                if (stream != null)
                {
                    // Read as UTF-8, matching the encoding SaveSettings writes.
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        result = reader.ReadToEnd();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Creates or overwrites the file at a web-relative path and returns the loaded File.
        /// </summary>
        private static File SaveSettings(ClientContext context, string fileContent, string fileWebRelUrl)
        {
            File file = null;

            // split into folder and file name
            int lastSlash = fileWebRelUrl.LastIndexOf('/');
            // The path must contain '/'. With none, lastSlash is -1 and Substring throws. E.g.
            // "sbSolutionStudio/<id>/configuration.txt" splits into "sbSolutionStudio/<id>" and
            // "configuration.txt".
            var settingsFolderRelUrl = fileWebRelUrl.Substring(0, lastSlash);
            var settingsFileName = fileWebRelUrl.Substring(lastSlash + 1);

            // check if something went wrong. Throw exceptions in case
            if (string.IsNullOrEmpty(settingsFolderRelUrl))
            {
                throw new ArgumentException("Settings folder should not be empty.", fileWebRelUrl);
            }
            if (string.IsNullOrEmpty(settingsFileName))
            {
                throw new ArgumentException("Settings file name should not be empty.", fileWebRelUrl);
            }

            // fetch folder
            var folder = context.Web.GetFolderByServerRelativeUrl(CombineUrl(GetWebServerRelativeUrl(context), settingsFolderRelUrl));

            // save file to the given folder
            using (var stream = new MemoryStream())
            {
                var contentBytes = Encoding.UTF8.GetBytes(fileContent);
                stream.Write(contentBytes, 0, contentBytes.Length);
                // Write leaves the position at the end. Without rewinding, the upload would read
                // no bytes.
                stream.Seek(0, SeekOrigin.Begin);

                // Overwrite = true replaces an existing file of the same name instead of failing.
                Microsoft.SharePoint.Client.FileCreationInformation fileCreationInformation = new Microsoft.SharePoint.Client.FileCreationInformation()
                {
                    ContentStream = stream,
                    Url = settingsFileName,
                    Overwrite = true
                };

                file = folder.Files.Add(fileCreationInformation);
                context.Load(file);
                // Must run inside the using block, because the stream is read only when the
                // request is sent.
                context.ExecuteQueryRetry();
            }

            return file;
        }

        /// <summary>
        /// Combines two URL parts and drops all dublicating slashes and back slashes.
        /// </summary>
        /// <param name="baseUrlPath">The base URL path.</param>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        private static string CombineUrl(string baseUrlPath, string url)
        {
            // Null parts count as empty and backslashes become '/'. Only the join point is
            // adjusted; slashes inside either part are kept as given.
            string result = null;

            // check input
            if (string.IsNullOrEmpty(baseUrlPath))
            {
                baseUrlPath = "";
            }
            else
            {
                // replace all '\' with '/'
                baseUrlPath = baseUrlPath.Replace('\\', '/');
            }

            if (string.IsNullOrEmpty(url))
            {
                url = "";
            }
            else
            {
                // replace all '\' with '/'
                url = url.Replace('\\', '/');
            }

            // combine parts depending on '/' symbol in first and last items
            bool baseUrlPathEndsWithSlash = baseUrlPath.EndsWith("/");
            bool urlStartsWithSlash = url.StartsWith("/");

            // ("/sites/demo/", "/lib") and ("/sites/demo", "lib") both give "/sites/demo/lib".
            // ("", "lib") gives "/lib".
            if (baseUrlPathEndsWithSlash && urlStartsWithSlash)
            {
                result = baseUrlPath + url.Substring(1);
            }
            else if ((baseUrlPathEndsWithSlash && !urlStartsWithSlash)
                    || (!baseUrlPathEndsWithSlash && urlStartsWithSlash))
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
            // ServerRelativeUrl is loaded once per context. Later calls reuse it without another
            // round trip.
            if (!context.Web.IsPropertyAvailable(nameof(Web.ServerRelativeUrl)))
            {
                context.Load(context.Web, w => w.ServerRelativeUrl);
                context.ExecuteQueryRetry();
            }

            return context.Web.ServerRelativeUrl;
        }


        #endregion
    }
}
