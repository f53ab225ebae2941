/*
 * Lists the add-in unique names enabled for one solution by finding the solution's folder in the
 * sbSolutionStudio library, finding the apps settings file in it and deserializing its JSON.
 * GetAccelerators drives the chain folder, then file, then settings. Each step runs its own server
 * round trip, because the next step needs the objects the previous one loaded. It then merges
 * entries marked active with entries that have no activation state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Microsoft.SharePoint.Client;
using zenririx.PartnerPortal.Shared.Entities.AppsSettings;
using System.Web.Script.Serialization;
using File = Microsoft.SharePoint.Client.File;

namespace zenririx.PartnerPortal.Shared.Managers
{
    public class ContextualAppsSetingsProvider
    {
        private const string SolutionStudioFolder = "sbSolutionStudio";

        private const string AppsSettingsFile = "appssettings.txt";
        
        public const string DGAppUniqueName = "zenririxDocumentGenerator";
        public const string RFAppUniqueName = "RichForms";
        public const string ALAppUniqueName = "zenririxActionLinks";
        public const string LVSAppUniqueName = "zenririxListViewSearch";
        public const string ModernFormsAppUniqueName = "skyForms";
        public const string ListActionsAppUniqueName = "zenririxCommandActions";

        /// <summary>
        /// The provider keeps no state other than this context, which every step uses to load and
        /// execute its queries.
        /// </summary>
        readonly ClientContext context;

        public ContextualAppsSetingsProvider(ClientContext context)
        {
            this.context = context;
        }

        public List<string> GetAccelerators(Guid solutionId)
        {
            var solutionFolder = this.GetSolutionFolder(solutionId);
            var appsSettingsFile = this.GetAppsSettingsFile(solutionFolder);
            var appSettings = this.GetAppsSettings(appsSettingsFile);

            // Entries with IsActive false are dropped here and by the backward-compatible pass, so
            // only true or missing states reach the result. Active names come first, and
            // duplicates are not removed.
            var addins = appSettings.AppSettings.Where(x => { return x.IsActive.HasValue && x.IsActive.Value; }).Select(x => x.AppUniqueName).ToList();
            // Example: entries A active, B inactive, C without a state and the document generator
            // without a state give [A, C].
            var backwardCompatibleAddins = this.GetBackwardCompatibleAddins(appSettings);
            addins.AddRange(backwardCompatibleAddins);
            return addins;
        }

        private Folder GetSolutionFolder(Guid solutionId)
        {
            var studioFolders = this.context.Web.Lists.GetByTitle(SolutionStudioFolder).RootFolder.Folders;
            this.context.Load(studioFolders);
            this.context.ExecuteQueryRetry();

            Folder solutionFolder = null;
            foreach (var folder in studioFolders)
            {
                // Folder names are compared with the solution Guid's hyphenated form, ignoring
                // case. The loop does not stop at a match, so the last matching folder wins, and
                // null is returned when none matches.
                if (folder.Name.Equals(solutionId.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    solutionFolder = folder;
                }
            }

            return solutionFolder;
        }

        private File GetAppsSettingsFile(Folder solutionFolder)
        {
            File appsSettingsFile = null;
            var files = solutionFolder.Files;
            this.context.Load(files);
            this.context.ExecuteQueryRetry();

            foreach (var file in files)
            {
                // The file name is matched ignoring case, and as with folders, the last match is
                // kept or null is returned.
                if (file.Name.Equals(AppsSettingsFile, StringComparison.InvariantCultureIgnoreCase))
                {
                    appsSettingsFile = file;
                }
            }

            return appsSettingsFile;
        }

        private AppsSettings GetAppsSettings(File appsSettingsFile)
        {
            AppsSettings appSettings = null;

            // OpenBinaryDirect downloads the file by its server-relative URL in a separate
            // request, so the file object must already have been loaded by GetAppsSettingsFile.
            using (var sr = new StreamReader(File.OpenBinaryDirect(context, appsSettingsFile.ServerRelativeUrl).Stream))
            {
                var json = sr.ReadToEnd();
                var serializer = new JavaScriptSerializer();
                appSettings = serializer.Deserialize<AppsSettings>(json);
            }

            return appSettings;
        }

        /// <summary>
        /// Gets the backward compatible add-ins. Backward compatible add-ins are defined as all add-ins without an activation state, excluding the document generator.
        /// </summary>
        /// <param name="appsSettings">The apps settings.</param>
        /// <returns></returns>
        private List<string> GetBackwardCompatibleAddins(AppsSettings appsSettings)
        {
            return appsSettings.AppSettings.Where(x => { return !x.IsActive.HasValue && x.AppUniqueName != DGAppUniqueName; }).Select(x => x.AppUniqueName).ToList();
        }

      
    }
}
