using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using zenririx.SPApps.Common.ServerUtilities.Filters;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.Common;

namespace zenririx.SPNotifications.API
{
    /// <summary>
    /// Defines the <see cref="WebApiConfig" />
    /// </summary>
    public static class WebApiConfig
    {
        /// <summary>
        /// The Register
        /// </summary>
        /// <param name="config">The config<see cref="HttpConfiguration"/></param>
        public static void Register(HttpConfiguration config)
        {
            // API key authorization
            config.Filters.Add(new ApiKeyAuthorizeAttribute());

            // Web API configuration and services
            config.EnableCors();

            // Web API routes
            config.MapHttpAttributeRoutes();

            // Web API routes
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            // Added alongside, not in place of, any exception loggers already registered, so every
            // unhandled Web API exception also reaches AiExceptionLogger. This covers Web API
            // only; MVC errors go through the HandleErrorAttribute filter.
            config.Services.Add(typeof(IExceptionLogger), new AiExceptionLogger());
        }
    }
}
