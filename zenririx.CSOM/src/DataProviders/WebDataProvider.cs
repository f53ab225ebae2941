/*
 * Loads chosen Web properties on demand: GetWebProperty makes sure the selected properties are
 * loaded and returns the same Web object from the base provider.
 */
using System;
using System.Linq.Expressions;

namespace zenririx.CSOM.DataProviders
{
    using Microsoft.SharePoint.Client;

    public class WebDataProvider : BaseDataProvider
    {
        public WebDataProvider(ClientContext context)
            : base(context)
        { }

        public Web GetWebProperty(params Expression<Func<Web, object>>[] propertySelector)
        {
            Web.EnsureProperties(propertySelector);
            return Web;
        }
    }
}
