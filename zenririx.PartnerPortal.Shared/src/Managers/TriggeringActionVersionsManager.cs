/*
 * Keeps a versioned JSON file for each triggered or scheduled action among a solution's
 * configuration artifacts, handing storage to SolutionConfigurationArtifactsProvider. Each public
 * method that addresses a file derives the same folder and file name from the action kind, the
 * target list URL and the action id. As a result, Store, GetVersions, Load and Recycle all act on
 * one file per action. Store renames that file when the action id changes and skips saving an
 * unchanged configuration. It reports failures in later steps through its result object instead of
 * throwing.
 */
using Microsoft.SharePoint.Client;
using zenririx.PartnerPortal.Shared.Entities.TriggeringActions;
using zenririx.PartnerPortal.Shared.Providers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using File = Microsoft.SharePoint.Client.File;

namespace zenririx.PartnerPortal.Shared.Managers
{
    /// <summary>
    /// VersionAdded shows whether a save happened. The two exceptions come from secondary steps and
    /// stay null when those steps succeeded or were not run.
    /// </summary>
    public class TriggeringActionVersionStoreResult
    {
        public bool VersionAdded { get; set; }
        public Exception ModifiedByError { get; set; }
        public Exception KeepModifiedError { get; set; }
    }

    public static class TriggeringActionVersionsManager
    {
        /// <summary>
        /// Adds '%' and '#' to the platform's invalid file name characters; every such character in
        /// a name segment is replaced by '_'.
        /// </summary>
        private static readonly char[] InvalidNameChars = Path.GetInvalidFileNameChars().Concat(new[] { '%', '#' }).ToArray();

        public static TriggeringActionVersionStoreResult Store(ClientContext context, TriggeringActionSnapshot snapshot, string previousId, int? editorUserId, string editorEmail)
        {
            var result = new TriggeringActionVersionStoreResult();

            var folderName = GetFolderName(snapshot.Type);
            var listUrl = snapshot.Configuration.TargetListUrl;
            var fileName = GetFileName(context, listUrl, snapshot.Id);

            // rename the parent file if the action id was changed:
            if (!string.IsNullOrEmpty(previousId) && !string.Equals(previousId, snapshot.Id, StringComparison.OrdinalIgnoreCase))
            {
                var renameResult = SolutionConfigurationArtifactsProvider.RenameFile(
                    context, snapshot.SolutionId, folderName,
                    GetFileName(context, listUrl, previousId), fileName);

                result.KeepModifiedError = renameResult.KeepModifiedError;
            }

            var currentFileValue = SolutionConfigurationArtifactsProvider.ReadFile(context, snapshot.SolutionId, folderName, fileName, 0);

            // do not store the new version if there is nothing changed:
            if (currentFileValue != null && snapshot.HasSameConfiguration(TryDeserialize(currentFileValue)))
            {
                return result;
            }

            var file = SolutionConfigurationArtifactsProvider.SaveFile(context, snapshot.SolutionId, folderName, fileName, snapshot.Serialize());

            result.VersionAdded = true;

            // The version is already saved at this point, so a failure to set the editor is stored
            // in ModifiedByError instead of failing the store.
            try
            {
                SolutionConfigurationArtifactsProvider.SetModifiedBy(context, file, editorUserId, editorEmail);
            }
            catch (Exception ex)
            {
                result.ModifiedByError = ex;
            }

            return result;
        }

        public static List<SolutionConfigurationArtifactVersion> GetVersions(ClientContext context, Guid solutionId, TriggeringActionKind kind, string id, string listUrl)
        {
            return SolutionConfigurationArtifactsProvider.GetFileVersions(context, solutionId, GetFolderName(kind), GetFileName(context, listUrl, id));
        }

        public static TriggeringActionSnapshot Load(ClientContext context, Guid solutionId, TriggeringActionKind kind, string id, string listUrl, int versionId)
        {
            var value = SolutionConfigurationArtifactsProvider.ReadFile(context, solutionId, GetFolderName(kind), GetFileName(context, listUrl, id), versionId);

            // Deserialization errors propagate from here, unlike in Store.
            return value == null ? null : TriggeringActionSnapshot.Deserialize(value);
        }

        public static bool Recycle(ClientContext context, Guid solutionId, TriggeringActionKind kind, string id, string listUrl)
        {
            return SolutionConfigurationArtifactsProvider.RecycleFile(context, solutionId, GetFolderName(kind), GetFileName(context, listUrl, id));
        }

        public static string GetFolderName(TriggeringActionKind kind)
        {
            // Any kind other than Scheduled maps to TriggeredActions.
            return kind == TriggeringActionKind.Scheduled ? "ScheduledActions" : "TriggeredActions";
        }

        private static string GetFileName(ClientContext context, string listUrl, string id)
        {
            // Example: list URL /sites/demo/Lists/My%20Orders and id ABC give "My
            // Orders_abc.json". With no list URL and a context URL at the host root, both segments
            // are null and the name becomes "Site-root_abc.json".
            return string.Concat(
                GetLastSegment(listUrl) ?? GetLastSegment(new Uri(context.Url).AbsolutePath) ?? "Site-root",
                "_", id.ToLowerInvariant(), ".json");
        }

        private static string GetLastSegment(string url)
        {
            var segment = string.IsNullOrEmpty(url) ? null
                : Uri.UnescapeDataString(url).Split('/', '\\').LastOrDefault(s => !string.IsNullOrEmpty(s));

            return string.IsNullOrEmpty(segment) ? null : new string(segment.Select(c => InvalidNameChars.Contains(c) ? '_' : c).ToArray());
        }

        private static TriggeringActionSnapshot TryDeserialize(string content)
        {
            try
            {
                return TriggeringActionSnapshot.Deserialize(content);
            }
            catch (Exception)
            {
                // do not report any error here, the stored version has invalid content
                // and can be deleted via UI:
                return null;
            }
        }
    }
}
