// Stand-in for SharePoint's content database: one JSON file per site collection in a folder named by the
// appSetting "SharePointStandIn.StoreFolder" (environment variable SHAREPOINT_STANDIN_STORE overrides it).
// Shared by the client library stand-in and the stand-in's HTTP server (Server/).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client.StandIn
{
    public class SiteData
    {
        public string Url;
        public Guid Id;
        public Guid TenantId;
        public long ChangeCounter;
        public int NextPrincipalId = 100;
        public List<WebData> Webs = new List<WebData>();
        public List<PrincipalData> Principals = new List<PrincipalData>();
        public List<RoleDefinitionData> RoleDefinitions = new List<RoleDefinitionData>();
        public List<ChangeData> Changes = new List<ChangeData>();
        public List<AppData> Apps = new List<AppData>();
        public List<string> AppCatalogSites = new List<string>();
        public List<JObject> SentMails = new List<JObject>();
        [JsonIgnore] public string FilePath;
        [JsonIgnore] public string LoadedText;     // the file's text as this process last read or wrote it
        [JsonIgnore] public JToken Base;           // this process's last known state, the base of a merge
        [JsonIgnore] public string ServerRelativeUrl => new Uri(Url).AbsolutePath.TrimEnd('/');
    }

    public class WebData
    {
        public Guid Id;
        public string ServerRelativeUrl;
        public string Title;
        public int Language = 1033;
        public int TimeZoneBias;
        public string TimeZoneDescription = "(UTC) Coordinated Universal Time";
        public int LocaleId = 1033;
        public int DateFormat = 1;
        public Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public List<ListData> Lists = new List<ListData>();
        public List<FieldData> Fields = new List<FieldData>();
        public List<CustomActionData> CustomActions = new List<CustomActionData>();
        public List<Guid> Features = new List<Guid>();
        public Dictionary<string, Dictionary<string, string>> FolderProperties = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        public List<RoleAssignmentData> RoleAssignments = new List<RoleAssignmentData>();
        public bool HasUniqueRoleAssignments = true;
    }

    public class ListData
    {
        public Guid Id;
        public string Title;
        public string Url;              // server-relative url of the root folder
        public string Description;
        public int BaseTemplate = 100;
        public bool Hidden;
        public bool EnableVersioning;
        public int NextId = 1;
        public List<FieldData> Fields = new List<FieldData>();
        public List<ItemData> Items = new List<ItemData>();
        public List<RoleAssignmentData> RoleAssignments = new List<RoleAssignmentData>();
        public bool HasUniqueRoleAssignments;
        public List<SubscriptionData> Subscriptions = new List<SubscriptionData>();
        public List<EventReceiverData> EventReceivers = new List<EventReceiverData>();
        public List<CustomActionData> CustomActions = new List<CustomActionData>();
        public DateTime Created;
        public DateTime LastItemModifiedDate;
        [JsonIgnore] public bool IsLibrary => BaseTemplate == 101 || BaseTemplate == 109 || BaseTemplate == 119 || BaseTemplate == 850 || BaseTemplate == 700;
    }

    public class FieldData
    {
        public Guid Id;
        public string InternalName;
        public string Title;
        public string Type = "Text";
        public bool ReadOnlyField;
        public bool Hidden;
        public bool Required;
        public bool FromBaseType;
        public string Group;
        public string DefaultValue;
        public string LookupList;
        public string LookupField = "Title";
        public string[] Choices;
        public int DisplayFormat;
        public string Formula;
        public string SchemaXml;
        public string ClientSideComponentProperties;
    }

    public class ItemData
    {
        public int Id;
        public Dictionary<string, JToken> Values = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
        public List<VersionData> Versions = new List<VersionData>();
        public string Content;          // file bytes (base64) of a document
        public List<string> Attachments = new List<string>();
        public List<RoleAssignmentData> RoleAssignments = new List<RoleAssignmentData>();
        public bool HasUniqueRoleAssignments;
        public string CheckedOutTo;
    }

    public class VersionData
    {
        public string VersionLabel;
        public int VersionId;
        public DateTime Created;
        public int CreatedById;
        public Dictionary<string, JToken> Values = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
        public string Content;
    }

    public class PrincipalData
    {
        public int Id;
        public string LoginName;
        public string Title;
        public string Email;
        public bool IsGroup;
        public bool IsSiteAdmin;
        public List<int> Members = new List<int>();
        public Dictionary<string, string> Profile = new Dictionary<string, string>();   // user profile properties
    }

    public class RoleDefinitionData
    {
        public int Id;
        public string Name;
        public int RoleTypeKind;
        public int Order;
        public long PermissionsLow;
        public long PermissionsHigh;
    }

    public class RoleAssignmentData
    {
        public int PrincipalId;
        public List<int> RoleDefinitionIds = new List<int>();
    }

    public class ChangeData
    {
        public long Token;
        public DateTime Time;
        public string ChangeType;       // Add, Update, DeleteObject, Rename, ...
        public string ObjectType;       // Item, List, Web, Folder, File
        public Guid WebId;
        public Guid ListId;
        public int ItemId;
        public Guid UniqueId;
    }

    public class SubscriptionData
    {
        public string Id;
        public string NotificationUrl;
        public DateTime ExpirationDateTime;
        public string ClientState;
        public string Resource;
        public long NotifiedToken;      // the change log position up to which the server has notified
    }

    public class EventReceiverData
    {
        public Guid ReceiverId = Guid.NewGuid();
        public string ReceiverName;
        public string ReceiverUrl;
        public string ReceiverAssembly;
        public string ReceiverClass;
        public int EventType;
        public int SequenceNumber;
        public int Synchronization;
    }

    public class CustomActionData
    {
        public Guid Id = Guid.NewGuid();
        public string Name;
        public string Title;
        public string Location;
        public string ClientSideComponentId;
        public string ClientSideComponentProperties;
        public string RegistrationId;
        public int RegistrationType;
        public int Sequence;
    }

    public class AppData
    {
        public Guid Id = Guid.NewGuid();
        public Guid ProductId;
        public string Title;
        public string AppVersion;
        public string InstalledVersion;
        public bool Deployed;
        public bool SkipFeatureDeployment;
        public int Status = 1;
        public string Content;
        public string WebUrl;
    }

    /// <summary>Reads and writes the JSON files of the store folder.</summary>
    public static class SiteStore
    {
        public static string Folder
        {
            get
            {
                var f = Environment.GetEnvironmentVariable("SHAREPOINT_STANDIN_STORE");
                if (string.IsNullOrEmpty(f)) f = ConfigurationManager.AppSettings["SharePointStandIn.StoreFolder"];
                if (string.IsNullOrEmpty(f)) f = Path.Combine(Path.GetTempPath(), "sharepoint-standin");
                if (!Path.IsPathRooted(f)) f = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f);
                Directory.CreateDirectory(f);
                return f;
            }
        }

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        /// <summary>Opens the site collection whose Url is the longest prefix of the given url.</summary>
        public static SiteData Open(string url)
        {
            var target = url.TrimEnd('/') + "/";
            // first the files named as Save names them (the site's path with '_' for '/'), longest path first
            var segments = new Uri(url).AbsolutePath.Trim('/').Split('/');
            for (int n = segments.Length; n > 0; n--)
            {
                var named = Path.Combine(Folder, string.Join("_", segments.Take(n)) + ".json");
                if (!System.IO.File.Exists(named)) continue;
                var site = Read(named);
                if (site?.Url != null && target.StartsWith(site.Url.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase)) return site;
            }
            SiteData best = null;
            foreach (var path in Directory.GetFiles(Folder, "*.json"))
            {
                var site = Read(path);
                if (site?.Url == null) continue;
                var prefix = site.Url.TrimEnd('/') + "/";
                if (target.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && (best == null || prefix.Length > best.Url.TrimEnd('/').Length + 1))
                    best = site;
            }
            if (best == null)
                throw new System.Net.WebException("The remote server returned an error: (404) Not Found. No site collection in the store for " + url);
            return best;
        }

        public static SiteData Read(string path)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    var text = System.IO.File.ReadAllText(path);
                    var site = JsonConvert.DeserializeObject<SiteData>(text, Settings);
                    if (site == null) return null;
                    site.FilePath = path;
                    Complete(site, System.IO.File.GetLastWriteTimeUtc(path));
                    site.LoadedText = text;
                    site.Base = JToken.FromObject(site, JsonSerializer.Create(Settings));
                    return site;
                }
                catch (IOException) when (i < 50) { Thread.Sleep(20); }
            }
        }

        /// <summary>
        /// Writes the site file. When another process wrote it since this one read it, both sides' changes are
        /// merged (a three-way merge against this process's last known state), under a lock file.
        /// </summary>
        public static void Save(SiteData site)
        {
            if (site.FilePath == null)
                site.FilePath = Path.Combine(Folder, new Uri(site.Url).AbsolutePath.Trim('/').Replace('/', '_') + ".json");
            var serializer = JsonSerializer.Create(Settings);
            using (Lock(site.FilePath))
            {
                var disk = System.IO.File.Exists(site.FilePath) ? System.IO.File.ReadAllText(site.FilePath) : null;
                var ours = JToken.FromObject(site, serializer);
                var merged = disk == null || disk == site.LoadedText || site.Base == null;
                var result = merged ? ours : StoreMerge.Merge(site.Base, StoreMerge.Renumber(site.Base, ours, JToken.Parse(disk)), JToken.Parse(disk));
                var text = result.ToString(Formatting.Indented);
                var temporary = site.FilePath + "." + Process.GetCurrentProcess().Id + ".tmp";
                System.IO.File.WriteAllText(temporary, text);
                if (System.IO.File.Exists(site.FilePath)) System.IO.File.Replace(temporary, site.FilePath, null);
                else System.IO.File.Move(temporary, site.FilePath);
                site.LoadedText = merged ? text : null;
                site.Base = ours;
            }
        }

        /// <summary>
        /// A lock file made with CreateNew, so it holds between processes; it holds the owner's process id, and a lock
        /// whose owner is gone is taken over.
        /// </summary>
        static IDisposable Lock(string path)
        {
            var lockPath = path + ".lock";
            for (int i = 0; ; i++)
            {
                try
                {
                    var stream = new FileStream(lockPath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read, 1, FileOptions.DeleteOnClose);
                    var id = System.Text.Encoding.ASCII.GetBytes(Process.GetCurrentProcess().Id.ToString());
                    stream.Write(id, 0, id.Length);
                    stream.Flush();
                    return stream;
                }
                catch (IOException) when (i < 3000)
                {
                    if (OwnerIsGone(lockPath)) { try { System.IO.File.Delete(lockPath); } catch (IOException) { } }
                    else Thread.Sleep(10);
                }
            }
        }

        static bool OwnerIsGone(string lockPath)
        {
            try
            {
                var text = System.IO.File.ReadAllText(lockPath);
                if (text.Length == 0) return DateTime.UtcNow - System.IO.File.GetLastWriteTimeUtc(lockPath) > TimeSpan.FromSeconds(10);
                try { return Process.GetProcessById(int.Parse(text)).HasExited; }
                catch (ArgumentException) { return true; }
            }
            catch (IOException) { return false; }
        }

        /// <summary>Fills what a hand-written store file leaves out: the root web, built-in fields and item system values.</summary>
        public static void Complete(SiteData site) => Complete(site, DateTime.UtcNow);

        /// <summary>A Guid named by the text, so every process fills a missing id the same way.</summary>
        static Guid NameGuid(string name)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(name.ToLowerInvariant())));
        }

        public static void Complete(SiteData site, DateTime fileTime)
        {
            var root = site.ServerRelativeUrl;
            // A site collection's Id here is an MD5 hash of its url, and its TenantId a hash of
            // the host name, so any process derives the same values. In SharePoint, these ids are
            // assigned when the site or tenant is created and do not follow from the url.
            if (site.Id == Guid.Empty) site.Id = NameGuid(site.Url);
            if (site.TenantId == Guid.Empty)
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    site.TenantId = new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(new Uri(site.Url).Authority.ToLowerInvariant())));
            if (site.Webs.Count == 0) site.Webs.Add(new WebData { ServerRelativeUrl = root, Title = "Site" });
            // A site without role definitions gets only these four. A SharePoint site comes with
            // further built-in ones, such as Limited Access.
            if (site.RoleDefinitions.Count == 0)
            {
                site.RoleDefinitions.Add(new RoleDefinitionData { Id = 1073741829, Name = "Full Control", RoleTypeKind = 5, Order = 1, PermissionsLow = -1, PermissionsHigh = 0x7FFFFFFF });
                site.RoleDefinitions.Add(new RoleDefinitionData { Id = 1073741828, Name = "Design", RoleTypeKind = 4, Order = 32, PermissionsLow = 0x7FFFFFFF, PermissionsHigh = 0x1 });
                site.RoleDefinitions.Add(new RoleDefinitionData { Id = 1073741827, Name = "Contribute", RoleTypeKind = 3, Order = 64, PermissionsLow = 0x7FFFFBFF, PermissionsHigh = 0 });
                site.RoleDefinitions.Add(new RoleDefinitionData { Id = 1073741826, Name = "Read", RoleTypeKind = 2, Order = 128, PermissionsLow = 0x1000031041, PermissionsHigh = 0 });
            }
            if (!site.Principals.Any(p => p.Id == 1073741823))
                site.Principals.Add(new PrincipalData { Id = 1073741823, LoginName = "SHAREPOINT\\system", Title = "System Account", IsSiteAdmin = true });
            foreach (var web in site.Webs)
            {
                if (web.ServerRelativeUrl == null) web.ServerRelativeUrl = root;
                if (web.Id == Guid.Empty) web.Id = NameGuid(site.Url + "|web|" + web.ServerRelativeUrl);
                foreach (var f in web.Fields) if (f.Id == Guid.Empty) f.Id = NameGuid(web.Id + "|" + (f.InternalName ?? f.Title));
                foreach (var list in web.Lists)
                {
                    if (list.Url == null) list.Url = web.ServerRelativeUrl.TrimEnd('/') + (list.IsLibrary ? "/" : "/Lists/") + (list.Title ?? "List").Replace(" ", "");
                    else if (!list.Url.StartsWith("/")) list.Url = web.ServerRelativeUrl.TrimEnd('/') + "/" + list.Url;
                    // Every list gets only the short built-in field set from BuiltInFields.
                    // SharePoint lists and libraries carry many more built-in fields, such as
                    // ContentType, and an item's value for one of those is absent here unless the
                    // file gives it.
                    foreach (var f in BuiltInFields(list.IsLibrary))
                        if (!list.Fields.Any(x => string.Equals(x.InternalName, f.InternalName, StringComparison.OrdinalIgnoreCase))) list.Fields.Add(f);
                    if (list.Id == Guid.Empty) list.Id = NameGuid(site.Url + "|list|" + list.Url);
                    if (list.Created == DateTime.MinValue) list.Created = fileTime;
                    if (list.LastItemModifiedDate == DateTime.MinValue) list.LastItemModifiedDate = fileTime;
                    foreach (var f in list.Fields)
                    {
                        if (f.Title == null) f.Title = f.InternalName;
                        if (f.InternalName == null) f.InternalName = f.Title.Replace(" ", "_x0020_");
                        if (f.Id == Guid.Empty) f.Id = NameGuid(list.Id + "|" + f.InternalName);
                    }
                    foreach (var item in list.Items)
                    {
                        if (item.Id == 0) item.Id = list.NextId;
                        list.NextId = Math.Max(list.NextId, item.Id + 1);
                        if (!item.Values.ContainsKey("GUID")) item.Values["GUID"] = NameGuid(list.Id + "|" + item.Id).ToString();
                        if (!item.Values.ContainsKey("Created")) item.Values["Created"] = fileTime;
                        CompleteItem(list, item, null);
                        // an item the file gives without versions is at its current version (SharePoint's history holds it)
                        var label = (string)item.Values["_UIVersionString"];
                        if (item.Versions.Count == 0) item.Versions.Add(new VersionData { VersionLabel = label, VersionId = (int)(decimal.Parse(label, System.Globalization.CultureInfo.InvariantCulture) * 512), Created = (DateTime)item.Values["Modified"], CreatedById = 1073741823, Values = item.Values.ToDictionary(k => k.Key, k => k.Value.DeepClone(), StringComparer.OrdinalIgnoreCase), Content = item.Content });
                    }
                }
            }
        }

        internal static void CompleteItem(ListData list, ItemData item, string folderUrl)
        {
            var v = item.Values;
            v["ID"] = item.Id;
            if (!v.ContainsKey("FSObjType")) v["FSObjType"] = 0;
            bool isFolder = (int)v["FSObjType"] == 1;
            if (!v.ContainsKey("FileDirRef") || v["FileDirRef"].Type == JTokenType.Null) v["FileDirRef"] = folderUrl ?? list.Url;
            else if (!((string)v["FileDirRef"]).StartsWith("/")) v["FileDirRef"] = list.Url + "/" + ((string)v["FileDirRef"]).Trim('/');
            if (!v.ContainsKey("FileLeafRef") || v["FileLeafRef"].Type == JTokenType.Null)
                v["FileLeafRef"] = list.IsLibrary || isFolder ? (string)v["Title"] ?? item.Id.ToString() : item.Id + "_.000";
            v["FileRef"] = (string)v["FileDirRef"] + "/" + (string)v["FileLeafRef"];
            if (!v.ContainsKey("Created")) v["Created"] = DateTime.UtcNow;
            if (!v.ContainsKey("Modified")) v["Modified"] = v["Created"];
            if (!v.ContainsKey("Author")) v["Author"] = JObject.FromObject(new { LookupId = 1073741823, LookupValue = "System Account" });
            if (!v.ContainsKey("Editor")) v["Editor"] = v["Author"];
            if (!v.ContainsKey("GUID")) v["GUID"] = Guid.NewGuid().ToString();
            if (!v.ContainsKey("UniqueId")) v["UniqueId"] = v["GUID"];
            if (!v.ContainsKey("ContentTypeId")) v["ContentTypeId"] = isFolder ? "0x0120" : list.IsLibrary ? "0x0101" : "0x01";
            if (!v.ContainsKey("_UIVersionString")) v["_UIVersionString"] = "1.0";
            if (!v.ContainsKey("owshiddenversion")) v["owshiddenversion"] = 1;
        }

        /// <summary>
        /// This is a fixed list. Whether the list is a library changes only FileLeafRef's read-only
        /// flag and not which fields exist, whereas SharePoint gives libraries a different set of
        /// fields from lists.
        /// </summary>
        static IEnumerable<FieldData> BuiltInFields(bool library)
        {
            FieldData F(string name, string type, bool ro = true, bool hidden = false) => new FieldData { InternalName = name, Title = name, Type = type, ReadOnlyField = ro, Hidden = hidden, FromBaseType = true };
            yield return F("ID", "Counter");
            yield return new FieldData { InternalName = "Title", Title = library ? "Title" : "Title", Type = "Text", FromBaseType = true };
            yield return F("Created", "DateTime");
            yield return F("Modified", "DateTime");
            yield return F("Author", "User");
            yield return F("Editor", "User");
            yield return F("FileRef", "Lookup", true, true);
            yield return F("FileDirRef", "Lookup", true, true);
            yield return F("FileLeafRef", "File", !library);
            yield return F("FSObjType", "Lookup", true, true);
            yield return F("ContentTypeId", "ContentTypeId", true, true);
            yield return F("GUID", "Guid", true, true);
            yield return F("UniqueId", "Lookup", true, true);
            yield return F("_UIVersionString", "Text", true, true);
            yield return F("owshiddenversion", "Integer", true, true);
            yield return F("Attachments", "Attachments", true);
        }

        /// <summary>
        /// Change tokens here are a plain per-site counter incremented by one for each logged
        /// change. SharePoint's change tokens carry a string made of several semicolon-separated
        /// parts, not a single number.
        /// </summary>
        public static long Log(SiteData site, string changeType, string objectType, Guid webId, Guid listId = default(Guid), int itemId = 0, Guid uniqueId = default(Guid))
        {
            var token = ++site.ChangeCounter;
            site.Changes.Add(new ChangeData { Token = token, Time = DateTime.UtcNow, ChangeType = changeType, ObjectType = objectType, WebId = webId, ListId = listId, ItemId = itemId, UniqueId = uniqueId });
            return token;
        }
    }
}
