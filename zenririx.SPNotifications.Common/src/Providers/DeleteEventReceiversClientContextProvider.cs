/*
 * Gives event-receiver removal code a ClientContext for the configuration's web URL. GetContext
 * and IsTrusted each create a new SP2019DeploymentContextProvider from that URL and delegate to
 * it, so nothing is cached and the configuration's current WebUrl is always used.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.SPAccessProvider;
using zenririx.Common.SPAccessProvider.ContextProviders;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.Common.Providers
{
    public class DeleteEventReceiversClientContextProvider : IContextProvider
    {
        private readonly IRetrievableConfiguration _configuration;

        public DeleteEventReceiversClientContextProvider(IRetrievableConfiguration configuration)
        {
            _configuration = configuration;
        }

        public ClientContext GetContext()
        {
            return GetContextProvider().GetContext();
        }

        public bool IsTrusted()
        {
            return GetContextProvider().IsTrusted();
        }

        private IContextProvider GetContextProvider()
        {
            return new SP2019DeploymentContextProvider(this._configuration.WebUrl);
        }
    }
}
