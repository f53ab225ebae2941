/*
 * Only binds a client context through the base class and adds no members.
 */
using Microsoft.SharePoint.Client;

namespace zenririx.CSOM.DataProviders
{
    public class CustomActionDataProvider : BaseDataProvider
    {
        public CustomActionDataProvider(ClientContext context) : base(context)
        {
        }
    }
}
