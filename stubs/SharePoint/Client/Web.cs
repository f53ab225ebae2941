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
        public string Url => Data.Url;
        public string ServerRelativeUrl => Data.ServerRelativeUrl;
        public Web RootWeb => new Web(Ctx, Data.Webs.OrderBy(w => w.ServerRelativeUrl.Length).First());
        public FeatureCollection Features => new FeatureCollection(Ctx, RootWeb.Data.Features);
    }

    public class Web : SecurableObject
    {
        internal readonly WebData Data;
        internal Web(ClientContext ctx, WebData data) : base(ctx) { Data = data; }
        internal override List<RoleAssignmentData> Assignments => Data.RoleAssignments;
        internal override bool Unique { get => Data.HasUniqueRoleAssignments; set => Data.HasUniqueRoleAssignments = value; }

        public Guid Id => Data.Id;
        /// <summary>
        /// Setting Title changes the stored web at once, without Update or ExecuteQuery, unlike the
        /// real Web.
        /// </summary>
        public string Title { get => Data.Title; set => Data.Title = value; }
        public uint Language => (uint)Data.Language;
        public string ServerRelativeUrl => Data.ServerRelativeUrl;
        public string Url => Ctx.HostUrl + Data.ServerRelativeUrl;
        /// <summary>
        /// Always "STS" in this stub, even for a site created with another template; the real
        /// property gives the web's own template.
        /// </summary>
        public string WebTemplate => "STS";
        public ListCollection Lists => new ListCollection(Ctx, this);
        public PropertyValues AllProperties => new PropertyValues(Ctx, Data.Properties);
        public RegionalSettings RegionalSettings => new RegionalSettings(Ctx, Data);
        public UserCustomActionCollection UserCustomActions => new UserCustomActionCollection(Ctx, Data.CustomActions);
        public FeatureCollection Features => new FeatureCollection(Ctx, Data.Features);
        /// <summary>
        /// Always the stored principal with this fixed Id, not the signed-in caller as in the real
        /// Web; First throws if the store lacks it.
        /// </summary>
        public User CurrentUser => new User(Ctx, Ctx.SiteData.Principals.First(p => p.Id == 1073741823));
        public UserCollection SiteUsers => new UserCollection(Ctx, null);
        public GroupCollection SiteGroups => new GroupCollection(Ctx);
        public RoleDefinitionCollection RoleDefinitions => new RoleDefinitionCollection(Ctx);
        public List SiteUserInfoList => Lists.EnsureUserInformationList();
        /// <summary>
        /// Finds the group by the web's title plus the suffix and creates it when missing; the real
        /// property only reads the web's associated group and creates none.
        /// </summary>
        public Group AssociatedOwnerGroup => GroupNamed(" Owners");
        public Group AssociatedMemberGroup => GroupNamed(" Members");
        public Group AssociatedVisitorGroup => GroupNamed(" Visitors");
        public BasePermissions EffectiveBasePermissions => BasePermissions.Full();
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
        public List GetListById(Guid id) => Lists.GetById(id);

        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl) => Folder.Find(Ctx, this, serverRelativeUrl);
        public Folder GetFolderByServerRelativePath(ResourcePath path) => GetFolderByServerRelativeUrl(path.DecodedUrl);
        public File GetFileByServerRelativeUrl(string serverRelativeUrl) => File.Find(Ctx, this, serverRelativeUrl);
        public File GetFileByServerRelativePath(ResourcePath path) => GetFileByServerRelativeUrl(path.DecodedUrl);

        public User EnsureUser(string logonName) => SiteUsers.Ensure(logonName);
        /// <summary>
        /// Only logs an update, since changes are already in the stored web; the real Update is
        /// what sends them.
        /// </summary>
        public void Update() { Ctx.Queue(() => SiteStore.Log(Ctx.SiteData, "Update", "Web", Data.Id)); }

        internal override void Validate() { }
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
    }

    public class SiteCollectionAppCatalogAllowedListItem : ClientObject
    {
        internal SiteCollectionAppCatalogAllowedListItem(ClientContext ctx, string url) : base(ctx) { AbsoluteUrl = url; }
        public string AbsoluteUrl { get; }
    }

    public class PropertyValues : ClientObject
    {
        readonly Dictionary<string, string> values;
        internal PropertyValues(ClientContext ctx, Dictionary<string, string> values) : base(ctx) { this.values = values; }
        public Dictionary<string, object> FieldValues => values.ToDictionary(kv => kv.Key, kv => (object)kv.Value, StringComparer.OrdinalIgnoreCase);
        public object this[string propertyName]
        {
            get => values.TryGetValue(propertyName, out var v) ? v : null;
            // The value is stored as an invariant-culture string (or removed when null) when the
            // queued action runs; the real bag also needs Web.Update to save it.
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
        public string DecimalSeparator => ".";
        public string ThousandSeparator => ",";
    }

    public class TimeZone : ClientObject
    {
        readonly WebData web;
        internal TimeZone(ClientContext ctx, WebData web) : base(ctx) { this.web = web; }
        public string Description => web.TimeZoneDescription;
        /// <summary>
        /// Applies one fixed bias with no daylight saving, unlike the real time zone: a bias of 60
        /// turns 12:00 UTC into 11:00.
        /// </summary>
        public ClientResult<DateTime> UTCToLocalTime(DateTime date) => new ClientResult<DateTime>(DateTime.SpecifyKind(date.ToUniversalTime().AddMinutes(-web.TimeZoneBias), DateTimeKind.Unspecified));
        public ClientResult<DateTime> LocalTimeToUTC(DateTime date) => new ClientResult<DateTime>(DateTime.SpecifyKind(date.AddMinutes(web.TimeZoneBias), DateTimeKind.Utc));
    }

    public class FeatureCollection : ClientObjectCollection<Feature>
    {
        readonly List<Guid> ids;
        internal FeatureCollection(ClientContext ctx, List<Guid> ids) : base(ctx, () => ids.Select(i => new Feature(ctx, i))) { this.ids = ids; }
        /// <summary>
        /// force and featdefScope are ignored and no feature code runs; adding an active feature
        /// does nothing here, while the real call throws unless force is set.
        /// </summary>
        public Feature Add(Guid featureId, bool force, FeatureDefinitionScope featdefScope)
        {
            Ctx.Queue(() => { if (!ids.Contains(featureId)) ids.Add(featureId); });
            return new Feature(Ctx, featureId);
        }
        public void Remove(Guid featureId, bool force) => Ctx.Queue(() => ids.Remove(featureId));
    }

    public enum FeatureDefinitionScope { None }

    public class Feature : ClientObject
    {
        internal Feature(ClientContext ctx, Guid id) : base(ctx) { DefinitionId = id; }
        public Guid DefinitionId { get; }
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
    }

    public enum UserCustomActionRegistrationType { None, List, ContentType, ProgId, FileType }

    public class UserCustomAction : ClientObject
    {
        readonly List<CustomActionData> owner;
        readonly CustomActionData d;
        internal bool IsNew;
        internal UserCustomAction(ClientContext ctx, List<CustomActionData> owner, CustomActionData d) : base(ctx) { this.owner = owner; this.d = d; }
        internal override bool IsNull => d == null;
        public string Name { get => d.Name; set => d.Name = value; }
        public string Title { get => d.Title; set => d.Title = value; }
        public string Location { get => d.Location; set => d.Location = value; }
        public int Sequence { get => d.Sequence; set => d.Sequence = value; }
        public string RegistrationId { get => d.RegistrationId; set => d.RegistrationId = value; }
        public UserCustomActionRegistrationType RegistrationType { get => (UserCustomActionRegistrationType)d.RegistrationType; set => d.RegistrationType = (int)value; }
        public Guid ClientSideComponentId { get => Guid.TryParse(d.ClientSideComponentId, out var g) ? g : Guid.Empty; set => d.ClientSideComponentId = value.ToString(); }
        public string ClientSideComponentProperties { get => d.ClientSideComponentProperties; set => d.ClientSideComponentProperties = value; }
        public void Update() => Ctx.Queue(() => { if (!owner.Contains(d)) owner.Add(d); });
    }
}
