/*
 * When the isvCode app setting is non-empty, hooks the context's ExecutingWebRequest so every
 * later request's User-Agent gets the code appended; otherwise the context is left unchanged.
 */
using System.Configuration;
using Microsoft.SharePoint.Client;
using zenririx.Common.SPAccessProvider.ContextProviders;

namespace zenririx.Common.SPAccessProvider
{
    public static class IsvTracking
    {
        public static void SetIsvTracking(ClientContext context)
        {
            string isvCode = ConfigurationManager.AppSettings["isvCode"];
            if ( !string.IsNullOrEmpty( isvCode ) )
            {
                // Each call subscribes another handler, so calling twice on one context appends
                // the suffix twice.
                context.ExecutingWebRequest += (_, args) =>
                {
                    // Appends "@zenririx|code" to whatever User-Agent is already set.
                    args.WebRequestExecutor.RequestHeaders["User-Agent"] += string.Format( "@zenririx|{0}", isvCode );
                };
            }
        }
    }
}
