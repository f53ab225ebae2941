using System.ServiceProcess;

using log4net;

using zenririx.SPApps.Common.ServerUtilities.Utilities;

namespace zenririx.SPNotifications.CleanUpWebJob.SP2019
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

            log4net.Config.XmlConfigurator.Configure();
            ILog log = LogManager.GetLogger(typeof(Program));
            log.Info("Starting zenririx CleanUp Job...");

            CultureHelper.SetNeutralCulture();
            ServiceBase[] servicesToRun = new ServiceBase[]
            {
                new CleanUpWebJobService()
            };
            ServiceBase.Run(servicesToRun);
        }
    }
}
