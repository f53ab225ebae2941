/*
 * Makes sure the current site collection has its own app catalog, adding the site to the tenant's
 * list of such sites when it is missing. The method loads the site URLs and checks the tenant app
 * catalog's site list. It then confirms that the AppCatalog library exists at the site root, and
 * it writes only when either check fails. It returns true or throws; appCatalogCreated tells
 * whether a write happened.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Linq;

namespace zenririx.PartnerPortal.Shared.CSOM
{
    public class AppCatalogMgr
    {
        public ClientContext Context { get; }
        public Web Web { get; }

        public AppCatalogMgr(ClientContext ctx)
        {
            this.Context = ctx;
            Web = Context.Web;
        }

        // Ensure Site collection has associated an App Catalog site collection
        // In tenant level: TenantAppCatalog.SiteCollectionAppCatalogsSites must include site URL
        // Add an App Catalog document library

        public bool EnsureSiteCollectionAppCatalogExist()
        {
            // Discards the created flag, for callers that need only the result.
            return EnsureSiteCollectionAppCatalogExist(out bool appCatalogCreated);
        }

        public bool EnsureSiteCollectionAppCatalogExist(out bool appCatalogCreated)
        {
            appCatalogCreated = false;

            bool bEnabled = false;

            //Read Site URL
            Context.Site.EnsureProperties(
            s => s.Url,
            s => s.ServerRelativeUrl
            );

            // Url and ServerRelativeUrl were loaded just above; reading them unloaded would throw
            // in CSOM.
            string strSiteUrl = Context.Site.Url;
            string strSiteServerURL = Context.Site.ServerRelativeUrl;

            try
            {
                var allowedSites = Web.TenantAppCatalog.SiteCollectionAppCatalogsSites;

                Context.Load(allowedSites);

                Context.ExecuteQueryRetry();

                // Matches by absolute URL, ordinal and case-insensitive, so a difference in a
                // trailing slash counts as no match.
                bEnabled = allowedSites.Any(site => String.Equals(site.AbsoluteUrl, strSiteUrl, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception exError)
            {
                throw new Exception("Cannot check whether App Catalog is enabled on " + strSiteUrl + " site collection", exError);
            }

            // double-check
            if (bEnabled)
            {
                //Check AppCatalog exists
                var lstAppCatalog = Context.Site.RootWeb.GetList(strSiteServerURL.TrimEnd('/') + @"/AppCatalog");

                // TrimEnd prevents a double slash: "/sites/hr/" and "/sites/hr" both give
                // "/sites/hr/AppCatalog", and a root of "/" gives "/AppCatalog". Any query
                // failure, not only a missing list, counts as not enabled.
                Context.Load(lstAppCatalog, l => l.Id, l => l.Title);

                try
                {
                    Context.ExecuteQueryRetry();
                }
                catch (Exception)
                {
                    bEnabled = false;
                }
            }

            if (!bEnabled)
            {
                try
                {
                    Web.TenantAppCatalog.SiteCollectionAppCatalogsSites.Add(strSiteUrl);
                    Web.Update();

                    Context.ExecuteQuery();

                    bEnabled = true;

                    appCatalogCreated = true;
                }
                catch (Exception exError)
                {
                    throw new Exception("An error occurred on enabling App Catalog o " + strSiteUrl + " site collection", exError);
                }
            }
            return bEnabled;
        }
    }
}
