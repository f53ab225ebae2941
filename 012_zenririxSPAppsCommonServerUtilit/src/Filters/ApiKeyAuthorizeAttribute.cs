using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using zenririx.SPApps.Common.ServerUtilities.Cryptography;

namespace zenririx.SPApps.Common.ServerUtilities.Filters
{
    public class ApiKeyAuthorizeAttribute : ActionFilterAttribute
    {
        public ApiKeyAuthorizeAttribute()
        {
        }

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
        }

    }
}
