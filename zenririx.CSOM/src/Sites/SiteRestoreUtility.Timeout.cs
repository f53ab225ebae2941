using Microsoft.SharePoint.Client;

namespace zenririx.CSOM.Sites
{
    public partial class SiteRestoreUtility
    {
        /// <summary>
        /// Keeps the context's credentials and lets its requests run without a time limit.
        /// </summary>
        private static void SetCredentialsAndRequestTimeout(ClientContext s)
        {
            s.RequestTimeout = System.Threading.Timeout.Infinite;
        }
    }
}
