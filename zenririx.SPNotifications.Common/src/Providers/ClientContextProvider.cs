/*
 * Supplies a SharePoint ClientContext for a stored configuration. Each GetContext or IsTrusted
 * call builds a new deployment context provider and delegates to it, so no provider or context is
 * kept between calls. CreateContextProvider can also be called statically and returns an
 * SP2019DeploymentContextProvider for the given web URL.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.SPAccessProvider;
using zenririx.Common.SPAccessProvider.ContextProviders;
using zenririx.SPNotifications.DataAccess.Entities;
using System;

namespace zenririx.SPNotifications.Common.Providers
{
    public class ClientContextProvider : IContextProvider
    {
        private readonly IRetrievableConfiguration _configuration;

        public ClientContextProvider(
            IRetrievableConfiguration configuration, 
            bool useADAL)
        {
            _configuration = configuration;
        }

        public ClientContext GetContext()
        {
            return GetApplicableContextProvider().GetContext();
        }

        public bool IsTrusted()
        {
            return GetApplicableContextProvider().IsTrusted();
        }

        public static IContextProvider CreateContextProvider(Guid tenantId, string webUrl, DeploymentContextType? contextType = null, bool hasPublishData = false)
        {
            return new SP2019DeploymentContextProvider(webUrl);
        }

        IContextProvider GetApplicableContextProvider()
        {
            // The stored DeploymentContextType is cast to the enum only when it is present, and a
            // null value stays null. A non-null PublishDataId becomes hasPublishData = true.
            DeploymentContextType? contextType = null;
            if (_configuration.DeploymentContextType != null)
            {
                contextType = (DeploymentContextType)_configuration.DeploymentContextType.Value;
            }

            return CreateContextProvider(
                _configuration.TenantId, 
                _configuration.WebUrl, 
                contextType, 
                _configuration.PublishDataId != null);
        }
    }
}
