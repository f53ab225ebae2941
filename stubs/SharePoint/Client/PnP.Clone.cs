// Stands in for OfficeDevPnP.Core's ClientContextExtensions.Clone(clientContext, siteUrl, accessTokens), as 002's
// AddUsersToSiteAction calls it (through the class, not as an extension: the extension form is in
// PnP.CloneExtension.cs): a context on another site with the same credentials; the stand-in accepts any sign-in, so
// the access tokens are not used.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
    public static partial class ClientContextExtensions
    {
        public static ClientContext Clone(ClientRuntimeContext clientContext, string siteUrl, Dictionary<string, string> accessTokens)
        {
            return clientContext.Clone(siteUrl);
        }
    }
}
