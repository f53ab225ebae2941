// Stands in for OfficeDevPnP.Core's ClientContextExtensions.Clone(siteUrl, accessTokens) (namespace
// Microsoft.SharePoint.Client), called by 002's GetSiteAssociatedGroupsAction: a context on another site
// with the same credentials; the access tokens, when given, are not used by the stand-in (any sign-in is accepted).
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
    public static class ClientContextCloneExtensions
    {
        public static ClientContext Clone(this ClientRuntimeContext clientContext, string siteUrl, Dictionary<string, string> accessTokens)
        {
            return clientContext.Clone(siteUrl);
        }
    }
}
