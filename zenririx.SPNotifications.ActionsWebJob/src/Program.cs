using System.ServiceProcess;

using log4net;

using zenririx.SPApps.Common.ServerUtilities.Utilities;

namespace zenririx.SPNotifications.ActionsWebJob.SP2019
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // On Mono the first HttpUtility call would switch the configuration to web.config for good.
            System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;

            // Configure log4net before getting the logger, so the startup message uses the
            // configured output.
            log4net.Config.XmlConfigurator.Configure();
            ILog log = LogManager.GetLogger(typeof(Program));
            log.Info("Starting zenririx Actions Job...");
			
            // Set before the service starts, so the job runs under the neutral culture.
            CultureHelper.SetNeutralCulture();
            ServiceBase[] servicesToRun = new ServiceBase[]
            {
                new ActionsWebJobService()
            };
            ServiceBase.Run(servicesToRun);
        }
    }
}
