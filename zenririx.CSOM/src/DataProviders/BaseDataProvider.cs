/*
 * Gives each provider the client context and its Web, both captured once in the constructor.
 */
using Microsoft.SharePoint.Client;

namespace zenririx.CSOM.DataProviders
{
    public abstract class BaseDataProvider
    {
        private ClientContext _clientContext;
        private Web _web;

        protected BaseDataProvider(ClientContext context)
        {
            this.Context = context;
            // Reads context.Web, so a null context throws here.
            this.Web = context.Web;
        }

        /// <summary>
        /// The private setters let subclasses read these values but not replace them.
        /// </summary>
        protected ClientContext Context { get => _clientContext; private set => _clientContext = value; }
        protected Web Web { get => _web; private set => _web = value; }
    }
}
