// Stand-in for Microsoft.Online.SharePoint.TenantAdministration: Tenant (site collection properties, creating and
// removing site collections) over the store folder, where each site collection is one JSON file.
using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.StandIn;

namespace Microsoft.Online.SharePoint.TenantAdministration
{
    public enum DenyAddAndCustomizePagesStatus { Unknown, Disabled, Enabled }

    public class Tenant : ClientObject
    {
        public Tenant(ClientRuntimeContext context) : base(context) { }

        /// <summary>
        /// includeDetail is ignored in this stub, whereas the real call uses it to ask for the
        /// detailed site properties.
        /// </summary>
        public SiteProperties GetSitePropertiesByUrl(string url, bool includeDetail) => new SiteProperties(Ctx, url);

        /// <summary>Creates the site collection's store file (with its root web) when ExecuteQuery runs.</summary>
        public SpoOperation CreateSite(SiteCreationProperties siteCreationProperties)
        {
            var url = siteCreationProperties.Url.TrimEnd('/');
            Ctx.Queue(() =>
            {
                if (Directory.GetFiles(SiteStore.Folder, "*.json").Select(SiteStore.Read).Any(s => string.Equals(s?.Url?.TrimEnd('/'), url, StringComparison.OrdinalIgnoreCase)))
                    throw new ServerException("A site already exists at url " + url, "Microsoft.Online.SharePoint.Common.SpoException");
                var site = new SiteData { Url = url };
                site.Webs.Add(new WebData { ServerRelativeUrl = new Uri(url).AbsolutePath.TrimEnd('/'), Title = siteCreationProperties.Title, Language = (int)(siteCreationProperties.Lcid == 0 ? 1033 : siteCreationProperties.Lcid) });
                site.Webs[0].Properties["WebTemplate"] = siteCreationProperties.Template;
                SiteStore.Complete(site);
                SiteStore.Save(site);
            });
            return new SpoOperation(Ctx);
        }

        /// <summary>Removes the site collection's store file when ExecuteQuery runs.</summary>
        public SpoOperation RemoveSite(string siteUrl)
        {
            Ctx.Queue(() =>
            {
                var site = Directory.GetFiles(SiteStore.Folder, "*.json").Select(SiteStore.Read).FirstOrDefault(s => string.Equals(s?.Url?.TrimEnd('/'), siteUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                    ?? throw new ServerException("Cannot get site " + siteUrl, "Microsoft.Online.SharePoint.Common.SpoNoSiteException");
                // Deletes the store file outright, whereas the real RemoveSite moves the site
                // collection to the tenant recycle bin.
                System.IO.File.Delete(site.FilePath);
            });
            return new SpoOperation(Ctx);
        }
    }

    public class SiteCreationProperties
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Template { get; set; }
        public uint Lcid { get; set; }
    }

    /// <summary>
    /// This SpoOperation has no IsComplete or PollingInterval, unlike the real one that callers
    /// poll until the operation completes.
    /// </summary>
    public class SpoOperation : ClientObject
    {
        internal SpoOperation(ClientContext ctx) : base(ctx) { }
    }

    public class SiteProperties : ClientObject
    {
        readonly string url;
        SiteData data;
        internal SiteProperties(ClientContext ctx, string url) : base(ctx) { this.url = url.TrimEnd('/'); }
        SiteData Data => data ?? (data = Directory.GetFiles(SiteStore.Folder, "*.json").Select(SiteStore.Read).FirstOrDefault(s => string.Equals(s?.Url?.TrimEnd('/'), url, StringComparison.OrdinalIgnoreCase)));
        internal override bool IsNull => Data == null;
        internal override void Validate() { if (Loaded && Data == null) throw new ServerException("Cannot get site " + url, "Microsoft.Online.SharePoint.Common.SpoNoSiteException"); }
        /// <summary>Custom script is allowed unless the site's DenyAddAndCustomizePages property says otherwise.</summary>
        public DenyAddAndCustomizePagesStatus DenyAddAndCustomizePages
        {
            get => Data.Webs[0].Properties.TryGetValue("DenyAddAndCustomizePages", out var v) && Enum.TryParse<DenyAddAndCustomizePagesStatus>(v, out var s) ? s : DenyAddAndCustomizePagesStatus.Disabled;
            set => Data.Webs[0].Properties["DenyAddAndCustomizePages"] = value.ToString();
        }
    }
}
