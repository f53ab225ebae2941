using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using File = Microsoft.SharePoint.Client.File;

namespace zenririx.PartnerPortal.Shared.Providers
{
    public class SolutionConfigurationArtifactVersion
    {
        /// <summary>
        /// Gets or sets the identifier of the version.
        /// </summary>
        public int VersionId { get; set; }

        /// <summary>
        /// Gets or sets the label of the version.
        /// </summary>
        public string VersionLabel { get; set; }

        /// <summary>
        /// Gets or sets the creation time of the version.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Gets or sets the name of the user added the version.
        /// </summary>
        public string ModifiedBy { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating the version is current version.
        /// </summary>
        public bool IsCurrent { get; set; }
    }

    /// <summary>
    /// Renamed false means nothing was moved. Renamed true with KeepModifiedError set means the
    /// file was moved but its editor and date may not have been restored.
    /// </summary>
    public class SolutionConfigurationArtifactRename
    {
        /// <summary>
        /// Gets or sets the flag of whether the file has been renamed.
        /// </summary>
        public bool Renamed { get; set; }

        /// <summary>
        /// Gets or sets the failure reason of keeping the 'Editor' and 'Modified' of the file after renamed.
        /// </summary>
        public Exception KeepModifiedError { get; set; }
    }

    /// <summary>
    /// Provides ability to manage solution configuration artifacts.
    /// </summary>
    public static partial class SolutionConfigurationArtifactsProvider
    {
        /// <summary>
        /// The folder name to store solution configuration artifacts.
        /// </summary>
        public const string FolderName = "SolutionConfigurationArtifacts";

        /// <summary>
        /// The folder name to store solution configuration packages.
        /// </summary>
        public const string PackagesFolderName = "Packages";

        /// <summary>
        /// The folder name to store scheduled action definitions.
        /// </summary>
        public const string ScheduledActionsFolderName = "ScheduledActions";

        /// <summary>
        /// The folder name to store triggered action definitions.
        /// </summary>
        public const string TriggeredActionsFolderName = "TriggeredActions";

        /// <summary>
        /// The provisioned app version column name.
        /// </summary>
        private const string CreatedByAppVersionFieldName = "CreatedByAppVersion";

        /// <summary>
        /// Gets the standard file name for the specified solution configuration package.
        /// </summary>
        public static string GetPackageFileName(Guid packageId) => packageId.ToString("D") + ".zip";

        /// <summary>
        /// Gets the standard folder path to the solution configuration artifacts folder for the specified solution.
        /// </summary>
        public static string GetFolderPath(Guid solutionId, string subFolderName = null)
        {
            // A null or empty subFolderName gives the artifacts root, otherwise "<configuration
            // folder>/SolutionConfigurationArtifacts/Packages" for example.
            string folderPath = SolutionConfigurationProvider.GetSolutionConfigurationFolderPath(solutionId) + $"/{FolderName}";
            return string.IsNullOrEmpty(subFolderName) ? folderPath : $"{folderPath}/{subFolderName}";
        }

        /// <summary>
        /// Gets the solution configuration folder for the specified solution.
        /// </summary>
        public static Folder EnsureFolder(ClientContext context, Guid solutionId, string subFolderName)
        {
            // The parent artifacts folder goes through RestrictToOwners on every call, before the
            // sub folder is ensured.
            var artifatsFolder = context.Web.EnsureFolderPath(GetFolderPath(solutionId));
            RestrictToOwners(context, artifatsFolder);
            return context.Web.EnsureFolderPath(GetFolderPath(solutionId, subFolderName));
        }

        /// <summary>
        /// Saves a solution configuration package.
        /// </summary>
        public static string SavePackage(ClientContext context, Guid solutionId, Guid packageId, string packageVersion, Stream content)
        {
            var folder = EnsureFolder(context, solutionId, PackagesFolderName);
            var fileInfo = new FileCreationInformation
            {
                ContentStream = content,
                Url = GetPackageFileName(packageId),
                Overwrite = true
            };
            // Overwrite replaces an existing package with the same ID, because the file name comes
            // only from packageId.
            File uploadFile = folder.Files.Add(fileInfo);
            var item = uploadFile.ListItemAllFields;
            item[CreatedByAppVersionFieldName] = packageVersion;
            // The version field update is queued with the upload and sent by the single
            // ExecuteQueryRetry below.
            item.UpdateOverwriteVersion();
            context.Load(uploadFile, f => f.ServerRelativeUrl);
            context.ExecuteQueryRetry();
            return uploadFile.ServerRelativeUrl;
        }

        /// <summary>
        /// Recycles a solution configuration package.
        /// </summary>
        public static bool RecyclePackage(ClientContext context, Guid solutionId, Guid packageId)
        {
            return RecycleFile(context, solutionId, PackagesFolderName, GetPackageFileName(packageId));
        }

        /// <summary>
        /// Recycles a solution configuration artifact file.
        /// </summary>
        public static bool RecycleFile(ClientContext context, Guid solutionId, string subFolderName, string fileName)
        {
            var file = GetExistingFile(context, solutionId, subFolderName, fileName);
            // Returns false when the file is absent; nothing is recycled then.
            if (file is null)
            {
                return false;
            }
            file.Recycle();
            context.ExecuteQueryRetry();
            return true;
        }

        /// <summary>
        /// Renames a solution configuration artifact file.
        /// </summary>
        public static SolutionConfigurationArtifactRename RenameFile(ClientContext context, Guid solutionId, string subFolderName, string fileName, string newFileName)
        {
            var result = new SolutionConfigurationArtifactRename();
            var file = GetExistingFile(context, solutionId, subFolderName, fileName);
            // No move if the source is missing or the target name is already taken; Renamed stays
            // false.
            if (file is null || GetExistingFile(context, solutionId, subFolderName, newFileName) != null)
            {
                return result;
            }
            // Editor and Modified are captured before the move so they can be written back after
            // it.
            var fileItem = GetItemWithUtcDates(context, file);
            context.Load(fileItem);
            context.ExecuteQueryRetry();
            var editor = fileItem["Editor"] as FieldUserValue;
            var modified = fileItem["Modified"];
            // The target stays in the same sub folder; only the file name changes.
            file.MoveTo(GetFileServerRelativeUrl(context, solutionId, subFolderName, newFileName), MoveOperations.None);
            context.ExecuteQueryRetry();
            // Renamed is set once the move has succeeded. A failure in restoring the fields below
            // does not undo the move and is only reported.
            result.Renamed = true;
            // Keep the 'Modified' and 'Editor' on renaming if possibile.
            try
            {
                if (editor != null)
                {
                    fileItem["Editor"] = new FieldUserValue { LookupId = editor.LookupId };
                }
                if (modified is DateTime modifiedValue)
                {
                    // Local values are converted and unspecified ones are taken as UTC, e.g. 10:00
                    // Unspecified stays 10:00 but becomes UTC.
                    fileItem["Modified"] = ToUtc(modifiedValue);
                }
                // UpdateOverwriteVersion writes the fields back without adding another version.
                fileItem.UpdateOverwriteVersion();
                context.ExecuteQueryRetry();
            }
            catch (Exception keepModifiedError)
            {
                result.KeepModifiedError = keepModifiedError;
            }
            return result;
        }

        /// <summary>
        /// Reads a solution configuration artifact file as text.
        /// Returns null if not exists.
        /// </summary>
        public static string ReadFile(ClientContext context, Guid solutionId, string subFolderName, string fileName, int versionId = 0)
        {
            // UIVersion is loaded to tell whether the requested version is the current one.
            var file = GetExistingFile(context, solutionId, subFolderName, fileName, f => f.UIVersion);
            if (file is null)
            {
                return null;
            }
            // A versionId of 0 or equal to UIVersion reads the live file. Any other value is read
            // from the version history.
            ClientResult<Stream> stream =
                0 == versionId || versionId == file.UIVersion ?
                file.OpenBinaryStream() :
                file.Versions.GetById(versionId).OpenBinaryStream();
            context.ExecuteQueryRetry();
            // Decoded as UTF-8, matching the encoding SaveFile writes.
            using (StreamReader reader = new StreamReader(stream.Value, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Saves a solution configuration artifacts JSON file.
        /// Returns the SharePoint file object being saved.
        /// </summary>
        public static File SaveFile(ClientContext context, Guid solutionId, string subFolderName, string fileName, string content)
        {
            // An existing folder is reused as is. EnsureFolder, and with it RestrictToOwners, runs
            // only when the folder is missing.
            var folder = GetExistingFolder(context, solutionId, subFolderName) ?? EnsureFolder(context, solutionId, subFolderName);
            // A null content makes GetBytes throw before anything is uploaded.
            using (var contentStream = new MemoryStream(Encoding.UTF8.GetBytes(content)))
            {
                var fileInfo = new FileCreationInformation
                {
                    ContentStream = contentStream,
                    Url = fileName,
                    Overwrite = true
                };
                File uploadFile = folder.Files.Add(fileInfo);
                context.Load(uploadFile, f => f.ServerRelativeUrl);
                // The upload must run before the using block disposes the stream it reads from.
                context.ExecuteQueryRetry();
                return uploadFile;
            }
        }

        /// <summary>
        /// Set the 'Modified By' of the specifed file either via the specified user ID or the user email account.
        /// </summary>
        public static void SetModifiedBy(ClientContext context, File file, int? userId, string userEmail)
        {
            int uid;
            // A positive userId wins. Zero, a negative ID or null falls back to the email.
            if (userId.HasValue && 0 < userId.Value)
            {
                uid = userId.Value;
            }
            else if (!string.IsNullOrEmpty(userEmail))
            {
                // EnsureUser resolves the email to a site user so its ID can be used as the
                // lookup.
                var user = context.Web.EnsureUser(userEmail);
                context.Load(user, u => u.Id);
                context.ExecuteQueryRetry();
                uid = user.Id;
            }
            else
            {
                // If neither user ID nor user email account is specified, do nothing.
                return;
            }
            var item = file.ListItemAllFields;
            item["Editor"] = new FieldUserValue { LookupId = uid };
            // Overwriting the current version sets the editor without adding a version.
            item.UpdateOverwriteVersion();
            context.ExecuteQueryRetry();
        }

        /// <summary>
        /// Gets versions of the specified solution configuration artifacts JSON file.
        /// </summary>
        public static List<SolutionConfigurationArtifactVersion> GetFileVersions(ClientContext context, Guid solutionId, string subFolderName, string fileName)
        {
            var file = GetExistingFile(context, solutionId, subFolderName, fileName);
            if (file is null)
            {
                return new List<SolutionConfigurationArtifactVersion>();
            }
            // The versions are read through the item fetched again by list and item ID.
            var versions = GetItemWithUtcDates(context, file).Versions;
            context.Load(versions);
            context.ExecuteQueryRetry();
            return versions
                .Select(v => new SolutionConfigurationArtifactVersion
                {
                    VersionId = v.VersionId,
                    VersionLabel = v.VersionLabel,
                    Created = ToUtc(v.Created),
                    ModifiedBy = GetUserName(v.FieldValues, "Editor"),
                    IsCurrent = v.IsCurrentVersion
                })
                .OrderByDescending(v => v.VersionId)
                .ToList();
        }

        private static ListItem GetItemWithUtcDates(ClientContext context, File file)
        {
            var item = file.ListItemAllFields;
            // Only the item ID and its list ID are needed here. The item is then fetched again
            // through the list.
            context.Load(item, i => i.Id);
            context.Load(item.ParentList, l => l.Id);
            context.ExecuteQueryRetry();
            return context.Web.Lists.GetById(item.ParentList.Id).GetItemById(item.Id);
        }

        /// <summary>
        /// Converts the specified date/time to UTC, or sets the kind to 'UTC' if it is unspecified.
        /// </summary>
        private static DateTime ToUtc(DateTime value) => DateTimeKind.Unspecified != value.Kind ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);

        /// <summary>
        /// Gets the user name of the specified user field of this list item.
        /// </summary>
        private static string GetUserName(Dictionary<string, object> fieldValues, string fieldName)
        {
            // A missing field or a value that is not a user gives an empty string.
            var userField = (fieldValues.TryGetValue(fieldName, out var fieldValue) ? fieldValue : null) as FieldUserValue;
            return userField is null ? "" : userField.LookupValue;
        }

        /// <summary>
        /// Gets the server-relative URL of the solution configuration artifacts JSON file for the specified solution.
        /// </summary>
        private static string GetFileServerRelativeUrl(ClientContext context, Guid solutionId, string subFolderName, string fileName) =>
            $"{SolutionConfigurationProvider.GetSolutionConfigurationFolderServerRelativeUrl(context, solutionId)}/{FolderName}/{subFolderName}/{fileName}";

        /// <summary>
        /// Gets the solution configuration artifacts JSON file for the specified solution.
        /// </summary>
        private static File GetExistingFile(ClientContext context, Guid solutionId, string subFolderName, string fileName, params System.Linq.Expressions.Expression<Func<File, object>>[] retrievals)
        {
            var file = context.Web.GetFileByServerRelativeUrl(GetFileServerRelativeUrl(context, solutionId, subFolderName, fileName));
            var expressions = new List<System.Linq.Expressions.Expression<Func<File, object>>>();
            // Exists is always loaded, together with any properties the caller asks for.
            expressions.Add(f => f.Exists);
            expressions.AddRange(retrievals);
            context.Load(file, expressions.ToArray());
            try
            {
                context.ExecuteQueryRetry();
            }
            catch (ServerException ex) when (ex.ServerErrorTypeName == "System.IO.FileNotFoundException")
            {
                return null;
            }
            return file.Exists ? file : null;
        }

        /// <summary>
        /// Gets the solution configuration artifacts JSON folder for the specified solution.
        /// </summary>
        private static Folder GetExistingFolder(ClientContext context, Guid solutionId, string subFolderName)
        {
            // Built the same way as GetFileServerRelativeUrl, without the file name.
            string folderServerRelativeUrl = $"{SolutionConfigurationProvider.GetSolutionConfigurationFolderServerRelativeUrl(context, solutionId)}/{FolderName}/{subFolderName}";
            var folder = context.Web.GetFolderByServerRelativeUrl(folderServerRelativeUrl);
            context.Load(folder, f => f.Exists);
            try
            {
                context.ExecuteQueryRetry();
            }
            catch (ServerException ex) when (ex.ServerErrorTypeName == "System.IO.FileNotFoundException")
            {
                return null;
            }
            return folder.Exists ? folder : null;
        }
    }
}
