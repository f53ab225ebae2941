/*
 * Runs once when the ASP.NET application starts. It registers MVC areas, the Web API
 * configuration, global MVC filters and routes, then switches the Web API XML formatter to
 * XmlSerializer. Finally it configures log4net from the application config, logs a start message
 * and sets a neutral culture.
 */
using System.Web.Http;
using System.Xml.Serialization;
using log4net;
using zenririx.SPApps.Common.ServerUtilities.Utilities;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.Common;
using WebGrease;

namespace zenririx.SPNotifications.API
{
   using System.Net.Http.Formatting;
   using System.Web;
   using System.Web.Mvc;
   using System.Web.Optimization;
   using System.Web.Routing;

   public class WebApiApplication : HttpApplication
   {
      protected void Application_Start()
      {
         AreaRegistration.RegisterAllAreas();
         // GlobalConfiguration.Configure calls WebApiConfig.Register and then finalizes the Web
         // API configuration.
         GlobalConfiguration.Configure( WebApiConfig.Register );
         FilterConfig.RegisterGlobalFilters( GlobalFilters.Filters );
         RouteConfig.RegisterRoutes( RouteTable.Routes );

         var xmlFormatter = GlobalConfiguration.Configuration.Formatters.XmlFormatter;
         
         // TransfersDto gets its own XmlSerializer; the next line makes this formatter use
         // XmlSerializer rather than DataContractSerializer for every other type too.
         xmlFormatter.SetSerializer<TransfersDto>( new XmlSerializer( typeof( TransfersDto ) ) );
         xmlFormatter.UseXmlSerializer = true;
      

         // Setup the logger
         log4net.Config.XmlConfigurator.Configure();
         var logger = LogManager.GetLogger( typeof( WebApiApplication ) );

         // Setup Start
         logger.Info( "Starting zenririx Background Automation Service..." );

         CultureHelper.SetNeutralCulture();
      }
   }
}
