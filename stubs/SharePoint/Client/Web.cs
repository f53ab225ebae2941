// Stand-in for Microsoft.SharePoint.Client Site, Web, PropertyValues, RegionalSettings, TimeZone, Feature,
// UserCustomAction and their collections, over the JSON store.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.StandIn;

namespace Microsoft.SharePoint.Client
{
    public class Site : ClientObject
    {
        internal Site(ClientContext ctx) : base(ctx) { }
        SiteData Data => Ctx.SiteData;
        public Guid Id => Data.Id;
        public string Url => Data.Url;
        public string ServerRelativeUrl => Data.ServerRelativeUrl;
        public Web RootWeb => new Web(Ctx, Data.Webs.OrderBy(w => w.ServerRelativeUrl.Length).First());
        public FeatureCollection Features => new FeatureCollection(Ctx, RootWeb.Data.Features);
        public UserCustomActionCollection UserCustomActions => RootWeb.UserCustomActions;
        public User Owner => new User(Ctx, Ctx.SiteData.Principals.First(p => p.IsSiteAdmin));
        public Web OpenWeb(string strUrl) => OpenWebById(Data.Webs.First(w => w.ServerRelativeUrl.TrimEnd('/').EndsWith("/" + strUrl.Trim('/'), StringComparison.OrdinalIgnoreCase) || w.ServerRelativeUrl == strUrl).Id);
        public Web OpenWebById(Guid gWebId) => new Web(Ctx, Data.Webs.First(w => w.Id == gWebId));
        public ChangeCollection GetChanges(ChangeQuery query) => new ChangeCollection(Ctx, Changes.Read(Data, query, null, null));
    }

    public class Web : SecurableObject
    {
        internal readonly WebData Data;
        internal Web(ClientContext ctx, WebData data) : base(ctx) { Data = data; }
        internal override List<RoleAssignmentData> Assignments => Data.RoleAssignments;
        internal override bool Unique { get => Data.HasUniqueRoleAssignments; set => Data.HasUniqueRoleAssignments = value; }

        public Guid Id => Data.Id;
        public string Title { get => Data.Title; set => Data.Title = value; }
        public string Description { get => Data.Description; set => Data.Description = value; }
        public string ServerRelativeUrl => Data.ServerRelativeUrl;
        public string Url => Ctx.HostUrl + Data.ServerRelativeUrl;
        public uint Language => (uint)Data.Language;
        public string WebTemplate => "STS";
        public DateTime Created => DateTime.UtcNow;
        public ResourcePath ResourcePath => ResourcePath.FromDecodedUrl(Url);
        public ListCollection Lists => new ListCollection(Ctx, this);
        public WebCollection Webs => new WebCollection(Ctx, () => Ctx.SiteData.Webs.Where(w => w != Data && w.ServerRelativeUrl.StartsWith(Data.ServerRelativeUrl.TrimEnd('/') + "/") && !w.ServerRelativeUrl.Substring(Data.ServerRelativeUrl.TrimEnd('/').Length + 1).Contains("/")).Select(w => new Web(Ctx, w)));
        public PropertyValues AllProperties => new PropertyValues(Ctx, Data.Properties);
        public FieldCollection Fields => new FieldCollection(Ctx, Data.Fields, null, this);
        public FieldCollection AvailableFields => Fields;
        public RegionalSettings RegionalSettings => new RegionalSettings(Ctx, Data);
        public UserCustomActionCollection UserCustomActions => new UserCustomActionCollection(Ctx, Data.CustomActions);
        public FeatureCollection Features => new FeatureCollection(Ctx, Data.Features);
        public Folder RootFolder => new Folder(Ctx, this, null, Data.ServerRelativeUrl);
        public User CurrentUser => new User(Ctx, Ctx.SiteData.Principals.First(p => p.Id == 1073741823));
        public UserCollection SiteUsers => new UserCollection(Ctx, null);
        public GroupCollection SiteGroups => new GroupCollection(Ctx);
        public RoleDefinitionCollection RoleDefinitions => new RoleDefinitionCollection(Ctx);
        public List SiteUserInfoList => Lists.EnsureUserInformationList();
        public Group AssociatedOwnerGroup => GroupNamed(" Owners");
        public Group AssociatedMemberGroup => GroupNamed(" Members");
        public Group AssociatedVisitorGroup => GroupNamed(" Visitors");
        public BasePermissions EffectiveBasePermissions => BasePermissions.Full();
        public ContentTypeCollection ContentTypes => new ContentTypeCollection(Ctx, null);
        public ContentTypeCollection AvailableContentTypes => ContentTypes;
        public AppTileCollection AppTiles => new AppTileCollection(Ctx);
        public TenantCorporateCatalogAccessor TenantAppCatalog => new TenantCorporateCatalogAccessor(Ctx);

        Group GroupNamed(string suffix)
        {
            // a team site always has its three associated groups: create the missing one
            var g = Ctx.SiteData.Principals.FirstOrDefault(p => p.IsGroup && p.Title == Data.Title + suffix);
            if (g == null)
            {
                g = new PrincipalData { Id = Ctx.SiteData.NextPrincipalId++, IsGroup = true, Title = Data.Title + suffix, LoginName = Data.Title + suffix };
                Ctx.SiteData.Principals.Add(g);
                Ctx.Dirty = true;
            }
            return new Group(Ctx, g);
        }

        public List GetList(string strUrl)
        {
            var path = strUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? new Uri(strUrl).AbsolutePath : strUrl;
            path = Uri.UnescapeDataString(path).TrimEnd('/');
            return new List(Ctx, this, () => Data.Lists.FirstOrDefault(l => string.Equals(l.Url.TrimEnd('/'), path, StringComparison.OrdinalIgnoreCase)), path);
        }
        public List GetListByTitle(string title) => Lists.GetByTitle(title);
        public List GetListById(Guid id) => Lists.GetById(id);
        public List GetListUsingPath(ResourcePath path) => GetList(path.DecodedUrl);

        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl) => Folder.Find(Ctx, this, serverRelativeUrl);
        public Folder GetFolderByServerRelativePath(ResourcePath path) => GetFolderByServerRelativeUrl(path.DecodedUrl);
        public Folder GetFolderById(Guid id) => Folder.Find(Ctx, this, Folder.UrlOf(this, id));
        public File GetFileByServerRelativeUrl(string serverRelativeUrl) => File.Find(Ctx, this, serverRelativeUrl);
        public File GetFileByServerRelativePath(ResourcePath path) => GetFileByServerRelativeUrl(path.DecodedUrl);
        public File GetFileByUrl(string url) => GetFileByServerRelativeUrl(url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? new Uri(url).AbsolutePath : url);
        public File GetFileById(Guid id) => File.Find(Ctx, this, Folder.UrlOf(this, id));
        public ListItem GetListItem(string strUrl) => GetFileByServerRelativeUrl(strUrl).ListItemAllFields;

        public User EnsureUser(string logonName) => SiteUsers.Ensure(logonName);
        public User GetUserById(int userId) => SiteUsers.GetById(userId);
        public ChangeCollection GetChanges(ChangeQuery query) => new ChangeCollection(Ctx, Changes.Read(Ctx.SiteData, query, Data.Id, null));
        public void Update() { Ctx.Queue(() => SiteStore.Log(Ctx.SiteData, "Update", "Web", Data.Id)); }
        public void DeleteObject() { Ctx.Queue(() => Ctx.SiteData.Webs.Remove(Data)); }

        public ClientResult<bool> DoesUserHavePermissions(BasePermissions permissionMask) => new ClientResult<bool>(true);
        public ClientResult<BasePermissions> GetUserEffectivePermissions(string userName) => new ClientResult<BasePermissions>(BasePermissions.Full());

        internal override void Validate() { }
    }

    public class WebCollection : ClientObjectCollection<Web>
    {
        internal WebCollection(ClientContext ctx, Func<IEnumerable<Web>> source) : base(ctx, source) { }
    }

    public class AppTileCollection : ClientObjectCollection<AppTile>
    {
        internal AppTileCollection(ClientContext ctx) : base(ctx, () => Enumerable.Empty<AppTile>()) { }
    }

    public class TenantCorporateCatalogAccessor : ClientObject
    {
        internal TenantCorporateCatalogAccessor(ClientContext ctx) : base(ctx) { }
        public SiteCollectionAppCatalogAllowedList SiteCollectionAppCatalogsSites => new SiteCollectionAppCatalogAllowedList(Ctx);
    }

    /// <summary>Sites allowed a site collection app catalog (kept with the site in the store).</summary>
    public class SiteCollectionAppCatalogAllowedList : ClientObjectCollection<SiteCollectionAppCatalogAllowedListItem>
    {
        internal SiteCollectionAppCatalogAllowedList(ClientContext ctx) : base(ctx, () => ctx.SiteData.AppCatalogSites.Select(u => new SiteCollectionAppCatalogAllowedListItem(ctx, u))) { }

        /// <summary>Allows the site and creates its AppCatalog library, as the tenant does.</summary>
        public void Add(string absolutePath)
        {
            Ctx.Queue(() =>
            {
                var site = Ctx.SiteData;
                if (!string.Equals(site.Url.TrimEnd('/'), absolutePath.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                    throw new ServerException("The stand-in's store holds only this site collection: " + site.Url);
                if (!site.AppCatalogSites.Contains(absolutePath, StringComparer.OrdinalIgnoreCase)) site.AppCatalogSites.Add(absolutePath);
                var root = site.Webs.OrderBy(w => w.ServerRelativeUrl.Length).First();
                var url = site.ServerRelativeUrl + "/AppCatalog";
                if (!root.Lists.Any(l => string.Equals(l.Url, url, StringComparison.OrdinalIgnoreCase)))
                {
                    root.Lists.Add(new ListData { Title = "Apps for SharePoint", BaseTemplate = 336, Url = url });
                    SiteStore.Complete(site);
                }
            });
        }
        public void Remove(string absolutePath) => Ctx.Queue(() => Ctx.SiteData.AppCatalogSites.RemoveAll(u => string.Equals(u, absolutePath, StringComparison.OrdinalIgnoreCase)));
    }

    public class SiteCollectionAppCatalogAllowedListItem : ClientObject
    {
        internal SiteCollectionAppCatalogAllowedListItem(ClientContext ctx, string url) : base(ctx) { AbsoluteUrl = url; }
        public string AbsoluteUrl { get; }
    }

    public class AppTile : ClientObject
    {
        internal AppTile(ClientContext ctx) : base(ctx) { }
        public Guid ProductId { get; set; }
        public string Title { get; set; }
    }

    public class PropertyValues : ClientObject
    {
        readonly Dictionary<string, string> values;
        internal PropertyValues(ClientContext ctx, Dictionary<string, string> values) : base(ctx) { this.values = values; }
        public Dictionary<string, object> FieldValues => values.ToDictionary(kv => kv.Key, kv => (object)kv.Value, StringComparer.OrdinalIgnoreCase);
        public object this[string propertyName]
        {
            get => values.TryGetValue(propertyName, out var v) ? v : null;
            set => Ctx.Queue(() => { if (value == null) values.Remove(propertyName); else values[propertyName] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); });
        }
        public bool FieldValueExists(string fieldName) => values.ContainsKey(fieldName);
    }

    public class RegionalSettings : ClientObject
    {
        readonly WebData web;
        internal RegionalSettings(ClientContext ctx, WebData web) : base(ctx) { this.web = web; }
        public TimeZone TimeZone => new TimeZone(Ctx, web);
        public uint LocaleId => (uint)web.LocaleId;
        public string DateSeparator => "/";
        public int DateFormat => web.DateFormat;
        public string TimeSeparator => ":";
        public string DecimalSeparator => ".";
        public string ThousandSeparator => ",";
        public bool Time24 => false;
        public short FirstDayOfWeek => 0;
        public TimeZoneCollection TimeZones => new TimeZoneCollection(Ctx, new[] { new TimeZone(Ctx, web) });
    }

    public class TimeZoneCollection : ClientObjectCollection<TimeZone>
    {
        internal TimeZoneCollection(ClientContext ctx, IEnumerable<TimeZone> zones) : base(ctx, () => zones) { }
    }

    public class TimeZone : ClientObject
    {
        readonly WebData web;
        internal TimeZone(ClientContext ctx, WebData web) : base(ctx) { this.web = web; }
        public int Id => web.TimeZoneId;
        public string Description => web.TimeZoneDescription;
        public TimeZoneInformation Information => new TimeZoneInformation { Bias = web.TimeZoneBias };
        public ClientResult<DateTime> UTCToLocalTime(DateTime date) => new ClientResult<DateTime>(DateTime.SpecifyKind(date.ToUniversalTime().AddMinutes(-web.TimeZoneBias), DateTimeKind.Unspecified));
        public ClientResult<DateTime> LocalTimeToUTC(DateTime date) => new ClientResult<DateTime>(DateTime.SpecifyKind(date.AddMinutes(web.TimeZoneBias), DateTimeKind.Utc));
    }

    public class TimeZoneInformation
    {
        public int Bias { get; set; }
        public int DaylightBias { get; set; }
        public int StandardBias { get; set; }
    }

    public class FeatureCollection : ClientObjectCollection<Feature>
    {
        readonly List<Guid> ids;
        internal FeatureCollection(ClientContext ctx, List<Guid> ids) : base(ctx, () => ids.Select(i => new Feature(ctx, i))) { this.ids = ids; }
        public Feature GetById(Guid featureId) => new Feature(Ctx, featureId, !ids.Contains(featureId));
        public Feature Add(Guid featureId, bool force, FeatureDefinitionScope featdefScope)
        {
            Ctx.Queue(() => { if (!ids.Contains(featureId)) ids.Add(featureId); });
            return new Feature(Ctx, featureId);
        }
        public void Remove(Guid featureId, bool force) => Ctx.Queue(() => ids.Remove(featureId));
    }

    public enum FeatureDefinitionScope { None, Farm, Site, Web }

    public class Feature : ClientObject
    {
        readonly bool missing;
        internal Feature(ClientContext ctx, Guid id, bool missing = false) : base(ctx) { DefinitionId = id; this.missing = missing; }
        public Guid DefinitionId { get; }
        public string DisplayName => DefinitionId.ToString();
        internal override bool IsNull => missing;
    }

    public class UserCustomActionCollection : ClientObjectCollection<UserCustomAction>
    {
        readonly List<CustomActionData> data;
        internal UserCustomActionCollection(ClientContext ctx, List<CustomActionData> data) : base(ctx, () => data.Select(d => new UserCustomAction(ctx, data, d))) { this.data = data; }
        public UserCustomAction Add()
        {
            var d = new CustomActionData();
            var a = new UserCustomAction(Ctx, data, d) { IsNew = true };
            return a;
        }
        public UserCustomAction GetById(Guid id) => new UserCustomAction(Ctx, data, data.FirstOrDefault(d => d.Id == id));
        public void Clear() => Ctx.Queue(() => data.Clear());
    }

    public enum UserCustomActionRegistrationType { None, List, ContentType, ProgId, FileType }
    public enum UserCustomActionScope { Unknown, Site, Web, List }

    public class UserCustomAction : ClientObject
    {
        readonly List<CustomActionData> owner;
        readonly CustomActionData d;
        internal bool IsNew;
        internal UserCustomAction(ClientContext ctx, List<CustomActionData> owner, CustomActionData d) : base(ctx) { this.owner = owner; this.d = d; }
        internal override bool IsNull => d == null;
        public Guid Id => d.Id;
        public string Name { get => d.Name; set => d.Name = value; }
        public string Title { get => d.Title; set => d.Title = value; }
        public string Description { get => d.Description; set => d.Description = value; }
        public string Location { get => d.Location; set => d.Location = value; }
        public string ScriptBlock { get => d.ScriptBlock; set => d.ScriptBlock = value; }
        public string ScriptSrc { get => d.ScriptSrc; set => d.ScriptSrc = value; }
        public string Url { get => d.Url; set => d.Url = value; }
        public string Group { get => d.Group; set => d.Group = value; }
        public string ImageUrl { get => d.ImageUrl; set => d.ImageUrl = value; }
        public string CommandUIExtension { get => d.CommandUIExtension; set => d.CommandUIExtension = value; }
        public string HostProperties { get => d.HostProperties; set => d.HostProperties = value; }
        public int Sequence { get => d.Sequence; set => d.Sequence = value; }
        public string RegistrationId { get => d.RegistrationId; set => d.RegistrationId = value; }
        public UserCustomActionRegistrationType RegistrationType { get => (UserCustomActionRegistrationType)d.RegistrationType; set => d.RegistrationType = (int)value; }
        public Guid ClientSideComponentId { get => Guid.TryParse(d.ClientSideComponentId, out var g) ? g : Guid.Empty; set => d.ClientSideComponentId = value.ToString(); }
        public string ClientSideComponentProperties { get => d.ClientSideComponentProperties; set => d.ClientSideComponentProperties = value; }
        public BasePermissions Rights { get => new BasePermissions { Low = d.RightsLow, High = d.RightsHigh }; set { d.RightsLow = value.Low; d.RightsHigh = value.High; } }
        public void Update() => Ctx.Queue(() => { if (!owner.Contains(d)) owner.Add(d); });
        public void DeleteObject() => Ctx.Queue(() => owner.Remove(d));
    }
}
