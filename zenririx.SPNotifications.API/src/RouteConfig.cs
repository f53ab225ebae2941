/*
 * Registers the MVC URL routes: requests for .axd resources are excluded, one fixed route serves
 * the connector trust authorization response, and every other path falls through to the generic
 * controller/action/id pattern.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace zenririx.SPNotifications.API
{
    /// <summary>
    /// Defines the <see cref="RouteConfig" />
    /// </summary>
    public class RouteConfig
    {
        /// <summary>
        /// The RegisterRoutes
        /// </summary>
        /// <param name="routes">The routes<see cref="RouteCollection"/></param>
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // This route must be added before Default because routes are matched in order;
            // otherwise ConnectorTrust/AuthorizeResponse/x would match Default with id = x, and
            // appName would never be bound.
            routes.MapRoute(
                name: "ConnectorTrustAuthorizeResponse",
                url: "ConnectorTrust/AuthorizeResponse/{appName}",
                defaults: new { controller = "ConnectorTrust", action = "AuthorizeResponse" }
            );

            // This is the fallback route: an empty path resolves to Home/Index, and id may be
            // omitted.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
