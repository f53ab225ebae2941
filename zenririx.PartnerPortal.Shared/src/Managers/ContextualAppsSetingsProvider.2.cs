/*
 * Reads one solution's apps settings file from the sbSolutionStudio library and returns the app
 * unique names that count as enabled. GetAccelerators drives the whole path. GetSolutionFolder
 * finds the subfolder named after the solution id, GetAppsSettingsFile finds appssettings.txt
 * inside it, and GetAppsSettings downloads and deserializes that file with JavaScriptSerializer.
 * GetBackwardCompatibleAddins then adds the entries that carry no IsActive value. Every step makes
 * its own server round trip through the shared ClientContext.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using zenririx.PartnerPortal.Shared.Entities.AppsSettings;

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

        private readonly ClientContext context;

        public ContextualAppsSetingsProvider(ClientContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Explicitly active names come first, then the flagless ones. For entries A (true), B
        /// (false), C (null) and the document generator name (null), the result is [A, C].
        /// Duplicate names are not removed.
        /// </summary>
        public List<String> GetAccelerators(Guid solutionId)
        {
            var solutionFolder = GetSolutionFolder(solutionId);
            var settingsFile = GetAppsSettingsFile(solutionFolder);
            var settings = GetAppsSettings(settingsFile);

            var active = settings
                .AppSettings
                .Where(x => x.IsActive != null && (bool)x.IsActive)
                .Select(x => x.AppUniqueName)
                .ToList();

            var backwardCompatible = GetBackwardCompatibleAddins(settings);

            active.AddRange(backwardCompatible);
            return active;
        }

        private Folder GetSolutionFolder(Guid solutionId)
        {
            // All root subfolders of the library are loaded in one query and matched locally. The
            // name comparison ignores case, so a folder named with an upper-case GUID still
            // matches the lowercase solutionId.ToString().
            var folders = context.Web.Lists.GetByTitle(SolutionStudioFolder).RootFolder.Folders;
            context.Load(folders);
            context.ExecuteQueryRetry();

            // should not crash if not found
            Folder solutionFolder = null;
            foreach (var folder in folders)
            {
                if (folder.Name.Equals(solutionId.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    solutionFolder = folder;
                }
            }

            return solutionFolder;
        }

        private Microsoft.SharePoint.Client.File GetAppsSettingsFile(Folder solutionFolder)
        {
            Microsoft.SharePoint.Client.File settingsFile = null;
            var files = solutionFolder.Files;
            context.Load(files);
            context.ExecuteQueryRetry();
            foreach (var file in files)
            {
                if (file.Name.Equals(AppsSettingsFile, StringComparison.InvariantCultureIgnoreCase))
                {
                    settingsFile = file;
                }
            }

            return settingsFile;
        }

        private AppsSettings GetAppsSettings(Microsoft.SharePoint.Client.File appsSettingsFile)
        {
            AppsSettings appsSettings = null;
            // OpenBinaryDirect downloads the file by its server-relative URL as a direct request,
            // separate from the batched client query.
            using (var stream = new System.IO.StreamReader(Microsoft.SharePoint.Client.File.OpenBinaryDirect(context, appsSettingsFile.ServerRelativeUrl).Stream))
            {
                var stringData = stream.ReadToEnd();
                var jsSerializer = new JavaScriptSerializer();
                appsSettings = jsSerializer.Deserialize<AppsSettings>(stringData);
            }

            return appsSettings;
        }

        private List<string> GetBackwardCompatibleAddins(AppsSettings appsSettings)
        {
            // Entries with no IsActive value count as enabled, except the document generator,
            // which appears only when its IsActive is true.
            var backwardComaptible = appsSettings
                .AppSettings
                .Where(x => x.IsActive == null && x.AppUniqueName != DGAppUniqueName)
                .Select(x => x.AppUniqueName)
                .ToList();

            return backwardComaptible;
        }
    }
}
