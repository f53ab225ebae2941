using zenririx.Common.SPAccessProvider.ContextProviders;

namespace zenririx.Common.SPAccessProvider
{
    /// <summary>
    /// Base for per-deployment settings. A subclass supplies its deployment type and a provider
    /// built from SiteUrl, and can copy itself onto another site.
    /// </summary>
    public abstract class ContextData
    {
        private string siteUrl;

        /// <summary>
        /// The site url associated with the context data
        /// </summary>
        public string SiteUrl
        {
            get
            {
                return this.siteUrl;
            }
            set
            {
                this.siteUrl = value;
            }
        }

        /// <summary>
        /// Gets the type of context.
        /// </summary>
        public abstract DeploymentContextType ContextType { get; }

        /// <summary>
        /// Gets the context provider.
        /// </summary>        
        /// <returns>
        /// Returns an IContextProvider.
        /// </returns>
        public abstract IContextProvider GetContextProvider();

        /// <summary>
        /// Returns a new instance of the same kind bound to the given site URL, leaving this
        /// instance unchanged.
        /// </summary>
        public abstract ContextData Clone(string siteUrl);
    }
}
