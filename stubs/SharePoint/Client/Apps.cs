// Stand-in for app packages and app instances: OfficeDevPnP.Core.ALM AppManager/AppMetadata (application
// lifecycle in the app catalog), OfficeDevPnP.Core.Enums.AppCatalogScope, and the client library's
// AppInstance, AppInstanceStatus and AppInstanceErrorDetails. Packages are kept in the site's store file.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Client.StandIn;
using OfficeDevPnP.Core.Enums;

namespace OfficeDevPnP.Core.Enums
{
    /// <summary>
    /// AppManager keeps every package as an AppData entry in the site's store and saves the store
    /// after each change. Add reads the package's manifest, Deploy and Retract flip a flag, and
    /// Install and Upgrade copy the catalog version into InstalledVersion. AppInstance reads these
    /// same entries, so an app only has an instance once Install has run.
    /// </summary>
    public enum AppCatalogScope { Tenant, Sitecollection }
}

namespace Microsoft.SharePoint.Client
{
    public enum AppInstanceStatus { InvalidStatus, Installing, Canceling, Uninstalling, Installed, Upgrading, Initialized, UpgradeCanceling, Disabling, Disabled, SecretRolling, Recycling, Recycled, Restoring, RestoreCanceling }

    public class AppInstance : ClientObject
    {
        internal readonly AppData D;
        internal AppInstance(ClientContext ctx, AppData d) : base(ctx) { D = d; }
        internal override bool IsNull => D == null;
        internal override void Validate() { if (Loaded && D == null) throw new ServerException("The app instance does not exist on this web.", "System.ArgumentException"); }
        public AppInstanceStatus Status => (AppInstanceStatus)D.Status;
        /// <summary>
        /// InError is always false here, and GetErrorDetails always gives an empty list, so a
        /// failed install is never reported, unlike SharePoint.
        /// </summary>
        public bool InError => false;
        public ClientObjectList<AppInstanceErrorDetails> GetErrorDetails() => new ClientObjectList<AppInstanceErrorDetails>(Ctx, () => Enumerable.Empty<AppInstanceErrorDetails>());
    }

    public class AppInstanceErrorDetails : ClientObject
    {
        internal AppInstanceErrorDetails(ClientContext ctx) : base(ctx) { }
        public string ExceptionMessage { get; internal set; }
        public string ErrorDetail { get; internal set; }
    }

    public static class AppInstanceExtensions
    {
        public static AppInstance GetAppInstanceById(this Web web, Guid appInstanceId) => new AppInstance(web.Ctx, web.Ctx.SiteData.Apps.FirstOrDefault(a => a.Id == appInstanceId && a.InstalledVersion != null));

        /// <summary>The url of the app catalog site (the site collection's own catalog when it has one).</summary>
        public static Uri GetAppCatalog(this Web web) => new Uri(web.Ctx.SiteData.Url.TrimEnd('/') + "/AppCatalog");
    }
}

namespace OfficeDevPnP.Core.ALM
{
    using Microsoft.SharePoint.Client;

    public class AppMetadata
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public bool Deployed { get; set; }
        public Version AppCatalogVersion { get; set; }
        public Version InstalledVersion { get; set; }
        public bool CanUpgrade { get; set; }
    }

    /// <summary>Adds, deploys, installs, upgrades and retracts app packages of the site's catalog.</summary>
    public class AppManager
    {
        readonly ClientContext context;
        public AppManager(ClientContext context) { this.context = context; }

        SiteData Site => context.SiteData;

        static AppMetadata Meta(AppData a) => new AppMetadata
        {
            Id = a.Id, Title = a.Title, Deployed = a.Deployed, AppCatalogVersion = Version.Parse(a.AppVersion),
            InstalledVersion = a.InstalledVersion == null ? null : Version.Parse(a.InstalledVersion),
            CanUpgrade = a.InstalledVersion != null && Version.Parse(a.InstalledVersion) < Version.Parse(a.AppVersion),
        };

        AppData Find(AppMetadata app) => Site.Apps.FirstOrDefault(a => a.Id == app.Id) ?? throw new ServerException("The app does not exist in the app catalog: " + app.Title);

        void Save() => SiteStore.Save(Site);

        /// <summary>Uploads a package; title, product id and version come from the package's AppManifest.xml.</summary>
        public AppMetadata Add(byte[] file, string filename, bool overwrite = false, AppCatalogScope scope = AppCatalogScope.Tenant, int timeoutSeconds = 200)
        {
            // scope and timeoutSeconds are ignored here and in the other methods, since every
            // package goes to this site's single store. PnP, by contrast, picks the tenant or the
            // site collection catalog by scope.
            string title = Path.GetFileNameWithoutExtension(filename), version = "1.0.0.0";
            var productId = Guid.Empty;
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(file), ZipArchiveMode.Read))
                {
                    var entry = zip.Entries.FirstOrDefault(e => e.FullName.EndsWith("AppManifest.xml", StringComparison.OrdinalIgnoreCase));
                    if (entry != null)
                        using (var s = entry.Open())
                        {
                            var x = XElement.Load(s);
                            title = x.Descendants().FirstOrDefault(e => e.Name.LocalName == "Title")?.Value ?? (string)x.Attribute("Name") ?? title;
                            version = (string)x.Attribute("Version") ?? version;
                            Guid.TryParse(((string)x.Attribute("ProductID"))?.Trim('{', '}'), out productId);
                        }
                }
            }
            catch (InvalidDataException) { }
            var existing = Site.Apps.FirstOrDefault(a => string.Equals(a.Title, title, StringComparison.OrdinalIgnoreCase));
            if (existing != null && !overwrite) throw new ServerException($"A file with the name {filename} already exists.");
            var app = existing ?? new AppData { Title = title };
            if (existing == null) Site.Apps.Add(app);
            app.ProductId = productId == Guid.Empty ? app.Id : productId;
            app.AppVersion = version;
            app.Content = Convert.ToBase64String(file);
            app.Deployed = false;
            Save();
            return Meta(app);
        }

        public bool Deploy(AppMetadata appMetadata, bool skipFeatureDeployment = true, AppCatalogScope scope = AppCatalogScope.Tenant)
        {
            var app = Find(appMetadata);
            app.Deployed = true;
            app.SkipFeatureDeployment = skipFeatureDeployment;
            Save();
            return true;
        }

        public bool Retract(AppMetadata appMetadata, AppCatalogScope scope = AppCatalogScope.Tenant)
        {
            Find(appMetadata).Deployed = false;
            Save();
            return true;
        }

        public bool Install(AppMetadata appMetadata, AppCatalogScope scope = AppCatalogScope.Tenant)
        {
            var app = Find(appMetadata);
            if (!app.Deployed) throw new ServerException("The app is not deployed: " + app.Title);
            if (app.InstalledVersion != null) throw new ServerException("The app is already installed on this site: " + app.Title);
            // Install takes effect at once with the status Installed. In SharePoint, installing
            // runs in the background and the instance first reports Installing.
            app.InstalledVersion = app.AppVersion;
            app.Status = (int)AppInstanceStatus.Installed;
            app.WebUrl = context.Web.Url;
            Save();
            return true;
        }

        public bool Upgrade(AppMetadata appMetadata, AppCatalogScope scope = AppCatalogScope.Tenant)
        {
            var app = Find(appMetadata);
            if (app.InstalledVersion == null) throw new ServerException("The app is not installed on this site: " + app.Title);
            app.InstalledVersion = app.AppVersion;
            app.Status = (int)AppInstanceStatus.Installed;
            Save();
            return true;
        }

        public List<AppMetadata> GetAvailable(AppCatalogScope scope = AppCatalogScope.Tenant) => Site.Apps.Select(Meta).ToList();
    }
}
