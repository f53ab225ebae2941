using Microsoft.SharePoint.Client;

namespace zenririx.Common.SPAccessProvider.ContextProviders
{
    /// <summary>
    /// Gives the client context of a site and tells whether its credentials are accepted.
    /// </summary>
    public interface IContextProvider
    {
        ClientContext GetContext();

        bool IsTrusted();
    }
}
