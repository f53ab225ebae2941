/*
 * Starts the web application. It registers MVC areas, the Web API configuration, global MVC
 * filters and routes, then switches the Web API XML formatter to XmlSerializer for the three
 * transfer DTO types. Finally it configures log4net, logs startup and sets a neutral culture.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Http;
using System.Web.Routing;
using log4net;
using zenririx.SPApps.Common.ServerUtilities.Utilities;
using zenririx.SPNotifications.API.Transfer.Models;

namespace zenririx.SPNotifications.API
{
    /// <summary>
    /// Defines the <see cref="WebApiApplication" />
    /// </summary>
    public class WebApiApplication : System.Web.HttpApplication
    {
        /// <summary>
        /// The Application_Start
        /// </summary>
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            GlobalConfiguration.Configure(WebApiConfig.Register);

            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);

            // Use XmlSerializer for the transfer models
            var xmlFormatter = GlobalConfiguration.Configuration.Formatters.XmlFormatter;
            // Each transfer DTO gets its own XmlSerializer instance, and the UseXmlSerializer flag
            // below makes XmlSerializer the formatter's default for other types too.
            xmlFormatter.SetSerializer<TransfersDto>(new System.Xml.Serialization.XmlSerializer(typeof(TransfersDto)));
            xmlFormatter.SetSerializer<SiteTransferDto>(new System.Xml.Serialization.XmlSerializer(typeof(SiteTransferDto)));
            xmlFormatter.SetSerializer<ConnectorProvisionDto>(new System.Xml.Serialization.XmlSerializer(typeof(ConnectorProvisionDto)));
            xmlFormatter.UseXmlSerializer = true;

            // Logging is configured only after route and formatter setup, so failures earlier in
            // startup are not written through log4net.
            log4net.Config.XmlConfigurator.Configure();
            ILog log = LogManager.GetLogger(typeof(WebApiApplication));
            log.Info("Starting zenririx Background Automation Service...");

            CultureHelper.SetNeutralCulture();
        }
    }
}
