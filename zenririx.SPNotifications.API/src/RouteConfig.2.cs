/*
 * Sets up MVC's conventional routing.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace zenririx.SPNotifications.API
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Requests for .axd handler resources bypass MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // "/" resolves to HomeController.Index, and "/Home/Index/5" passes id 5.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
