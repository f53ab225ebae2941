/*
 * Context data whose provider is an SP2019DeploymentContextProvider built from SiteUrl, so the
 * provider is bound to whatever URL is set when GetContextProvider is called.
 */
using zenririx.Common.SPAccessProvider.ContextProviders;

namespace zenririx.Common.SPAccessProvider
{
    public class SP2019DeploymentContextData : ContextData
    {
        public SP2019DeploymentContextData()
        {

        }

        public SP2019DeploymentContextData(string siteUrl)
        {
            SiteUrl = siteUrl;
        }

        public override DeploymentContextType ContextType
        {
            get
            {
                return DeploymentContextType.SP2019Deployment;
            }
        }

        public override IContextProvider GetContextProvider()
        {
            return new SP2019DeploymentContextProvider(this.SiteUrl);
        }

        /// <summary>
        /// The clone takes the passed URL, not this instance's SiteUrl; only the type carries over.
        /// </summary>
        public override ContextData Clone(string siteUrl)
        {
            return new SP2019DeploymentContextData() { SiteUrl = siteUrl };
        }
    }
}
