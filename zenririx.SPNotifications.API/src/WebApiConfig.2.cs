/*
 * Configures Web API with a global API key authorization filter, CORS support, attribute routes
 * plus the api/{controller}/{id} convention, and an added exception logger.
 */
using System.Xml.Serialization;
using zenririx.SPApps.Common.ServerUtilities.Filters;
using zenririx.SPApps.Common.ServerUtilities.Utilities;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.Common;

namespace zenririx.SPNotifications.API
{
   using System.Net.Http;
   using System.Web.Http;

   public static class WebApiConfig
   {
      /// <summary>
      /// Filters in config.Filters run for every Web API action, whether it is convention-routed or
      /// attribute-routed.
      /// </summary>
      public static void Register( HttpConfiguration config )
      {
         // Web API configuration and services
         config.Filters.Add( new ApiKeyAuthorizeAttribute() );
         // With no policy argument this only turns CORS handling on; origins are allowed only
         // where an EnableCors attribute grants them.
         config.EnableCors();

         // Web API routes
         config.MapHttpAttributeRoutes();

         // For example, api/foo/5 reaches FooController with id 5, and api/foo leaves id unset.
         config.Routes.MapHttpRoute(
            name: "DefaultApi",
            routeTemplate: "api/{controller}/{id}",
            defaults: new { id = RouteParameter.Optional }
         );

         // Setup Logger
         config.Services.Add( typeof( System.Web.Http.ExceptionHandling.IExceptionLogger ), new AiExceptionLogger() );
      }
   }
}
