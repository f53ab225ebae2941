/*
 * Checks a shared API key on Web API requests before their actions run, using the app setting and
 * the header name from InternalApiHelper. Assigning a response in OnActionExecuting ends the
 * request there, so a rejected call never reaches the action.
 */
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using zenririx.SPApps.Common.ServerUtilities.Cryptography;
using zenririx.SPApps.Common.ServerUtilities.Helpers;

namespace zenririx.SPApps.Common.ServerUtilities.Filters
{
    public class ApiKeyAuthorizeAttribute : ActionFilterAttribute
    {
        public ApiKeyAuthorizeAttribute()
        {
        }

        /// <summary>
        /// A request passes when its "SB-ApiKey" header is the "InternalApiKey" setting (the key the internal API
        /// clients send), or when its action or controller allows anonymous calls; any other is answered 401.
        /// </summary>
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            if (actionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any()
                || actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any())
            {
                return;
            }

            var expectedKey = ConfigurationManager.AppSettings["InternalApiKey"];
            // TryGetValues returns false when the header is absent, which leaves requestKey null,
            // and null never equals a non-empty expected key.
            string requestKey = actionContext.Request.Headers.TryGetValues(InternalApiHelper.ApiKeyHeaderName, out var values) ? values.FirstOrDefault() : null;
            // A missing or empty setting rejects every non-anonymous request; only the first
            // header value is compared, as an exact, case-sensitive match.
            if (string.IsNullOrEmpty(expectedKey) || requestKey != expectedKey)
            {
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Unauthorized, "The API key is missing or wrong.");
            }
        }

    }
}
