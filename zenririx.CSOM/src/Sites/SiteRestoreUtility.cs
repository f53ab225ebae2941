/*
 * Rebuilds a site collection from a RestoreSiteConfiguration. It opens a client context on the
 * configured Url, sets SharePoint Online credentials, deletes any site at Url plus SiteTitle, then
 * creates a new one there from the named template. The context is disposed when the using block
 * ends.
 */
using System.Security;
using Microsoft.SharePoint.Client;
using OfficeDevPnP.Core.Utilities;

namespace zenririx.CSOM.Sites
{
    public partial class SiteRestoreUtility
    {
        public SiteRestoreUtility()
        {
        }

        public static void RestoreSite(RestoreSiteConfiguration configuration)
        {
            using (var context = new ClientContext(configuration.Url))
            {
                SetCredentialsAndRequestTimeout(context, configuration.UserName, configuration.Password);

                SetCredentialsAndRequestTimeout(context);

                var siteManager = new SiteManager(context);

                // Deleting first frees the url. DeleteSiteIfExists combines the same context Url
                // and title, so both steps target one address.
                siteManager.DeleteSiteIfExists(configuration.SiteTitle);

                string newSiteUrl = UrlUtility.Combine(configuration.Url, configuration.SiteTitle);

                siteManager.CreateSite(newSiteUrl, configuration.SiteTitle, configuration.TemplateName);
            }
        }

        private static void SetCredentialsAndRequestTimeout(ClientContext s, string userName, string password)
        {
            // SharePointOnlineCredentials takes a SecureString, so the password is copied in
            // character by character.
            SecureString secureString = new SecureString();
            var chars = password;
            foreach (char c in chars)
            {
                secureString.AppendChar(c);
            }
            s.Credentials = new SharePointOnlineCredentials(userName, secureString);

            // -1 is the infinite timeout value, so the client does not cut off slow delete or
            // create requests.
            s.RequestTimeout = -1;
        }
    }
}
