using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Microsoft.Online.SharePoint.TenantAdministration;
using OfficeDevPnP.Core.Utilities;

namespace zenririx.CSOM.Sites
{
    /// <summary>
    /// Wraps the context it is given and runs its site operations against that context.
    /// </summary>
    public class SiteManager
    {
        private readonly ClientContext context;

        public SiteManager(ClientContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Removes the site collection named by the title under the context's url, when there is one.
        /// </summary>
        public void DeleteSiteIfExists(string siteTitle)
        {
            string siteUrl = UrlUtility.Combine(this.context.Url, siteTitle);
            var tenant = new Tenant(this.context);
            var properties = tenant.GetSitePropertiesByUrl(siteUrl, false);
            this.context.Load(properties);
            try
            {
                this.context.ExecuteQuery();
            }
            catch (ServerException)
            {
                return;
            }

            tenant.RemoveSite(siteUrl);
            this.context.ExecuteQuery();
        }

        /// <summary>
        /// Creates a site collection at the url with the given title and web template.
        /// </summary>
        public void CreateSite(string siteUrl, string siteTitle, string templateName)
        {
            var tenant = new Tenant(this.context);
            tenant.CreateSite(new SiteCreationProperties
            {
                Url = siteUrl,
                Title = siteTitle,
                Template = templateName
            });
            this.context.ExecuteQuery();
        }
    }
}
