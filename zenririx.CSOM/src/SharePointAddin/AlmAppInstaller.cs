using OfficeDevPnP.Core.ALM;
using Microsoft.SharePoint.Client;
using System.Collections.Generic;
using System.Linq;
using System;
using OfficeDevPnP.Core.Enums;
using Logger = zenririx.SPApps.Common.ServerUtilities.Logger;

namespace zenririx.CSOM.SharePointAddin
{

    /// <summary>
    /// Component to handle the Installation of app packages
    /// </summary>
    public partial class AlmAppInstaller
    {
        private readonly ClientContext context;
        private string deploymentMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlmAppInstaller" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public AlmAppInstaller(ClientContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Gets the context.
        /// </summary>
        /// <value>
        /// The context.
        /// </value>
        protected ClientContext Context
        {
            get { return this.context; }
        }

        /// <summary>
        /// Gets the installation status indicating if the package was installed successfully or failed. In thuch case you receive information regarding the error.
        /// </summary>
        /// <value>
        /// The installation message.
        /// </value>
        public string InstallationErrorMessage
        {
            get { return this.deploymentMessage; }
        }

        /// <summary>
        /// Set the message to be returned after the Installation.
        /// </summary>
        /// <param name="message">The message.</param>
        private void setInstallationMessage(string message)
        {
            this.deploymentMessage = message;
        }


        /// <summary>
        /// Install the specified package
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="throwError">Hand over failed message via exception</param>
        public void Install(AddinInstallationData data, bool throwError = true)
        {
            // Adding the package with overwrite returns its metadata, which shows whether it is
            // already deployed.
            var appMetadata = this.getAppMetadata(data);

            // Deploy failures are logged and always rethrown, whatever throwError says.
            if (!appMetadata.Deployed)
            {
                try
                {
                    deployAppPackage(appMetadata, data);
                }
                catch (System.Exception e)
                {
                    Logger.ApplicationInsight.TelemetryLogger.TrackException(e, new Dictionary<string, string>()
                    {
                        [Logger.ApplicationInsight.AITelemetryData.ACTIVITY] = "deploy_app_package",
                        [Logger.ApplicationInsight.AITelemetryData.ERROR_MESSAGE] = e.Message,
                        [Logger.ApplicationInsight.AITelemetryData.APP_CATALOG] = data.AppCatalogToUse.ToString()
                    });
                    throw;
                }
            }

            // Install failures are kept in InstallationErrorMessage and are rethrown only if
            // throwError is true.
            var appManager = this.getAppManager();
            try
            {
                appManager.Install(appMetadata, data.AppCatalogToUse);
            }
            catch (System.Exception e)
            {
                Logger.ApplicationInsight.TelemetryLogger.TrackException(e, new Dictionary<string, string>()
                {
                    [Logger.ApplicationInsight.AITelemetryData.ACTIVITY] = "install_app_package",
                    [Logger.ApplicationInsight.AITelemetryData.ERROR_MESSAGE] = e.Message,
                    [Logger.ApplicationInsight.AITelemetryData.APP_CATALOG] = data.AppCatalogToUse.ToString()
                });
                this.setInstallationMessage(e.Message);
                if (throwError)
                    throw;
            }
        }

        /// <summary>
        /// Deploys/ Upload Package to the App Catalog
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="appMetadata"></param>
        private void deployAppPackage(AppMetadata appMetadata, AddinInstallationData data)
        {
            var appManager = this.getAppManager(data);
            appManager.Deploy(appMetadata, data.SkipFeatureDeployment, data.AppCatalogToUse);
        }


        /// <summary>
        /// <see cref="https://github.com/SharePoint/PnP-Sites-Core/blob/master/Core/OfficeDevPnP.Core/Entities/AlmCore/AlmCoreExtensions.cs"/>
        /// >> "UnsetupPnPSupportInternal"
        /// The upgrade didn't recognize any update so we need to retract and deploy the app again. 
        /// Currently this doesn't work with "skipFeatureDeployment"===false
        /// </summary>
        /// <param name="data"></param>
        /// <param name="uniqueAppTitlePart">partial title that is 100% unique to this app. this part will be removed during installation.</param>
        public void Update(AddinInstallationData data, string uniqueAppTitlePart = "")
        {
            // An app whose title contains the given text is retracted first, so the new
            // package can be deployed and upgraded in its place.
            this.retractOtherVersionsInstallations(uniqueAppTitlePart, data);

            var appMetadata = this.getAppMetadata(data);

            // Deploying happens only when the package is not deployed yet, so repeated calls do
            // not redeploy.
            if (!appMetadata.Deployed)
            {
                this.deployAppPackage(appMetadata, data);
            }

            this.getAppManager().Upgrade(appMetadata, data.AppCatalogToUse);
        }


        private AppMetadata getAppMetadata(AddinInstallationData data)
        {
            // The final true overwrites an existing package of the same name; 200 is passed as the
            // timeout argument.
            return this.getAppManager().Add(data.AppBytes, data.FileName, true, data.AppCatalogToUse, 200);
        }


        /// <summary>
        /// Gets the URL of the tenant App Catalog
        /// </summary>
        /// <returns>Tenant App Catalog URL</returns>
        public System.Uri GetTenantAppCatalogUrl()
        {
            return Context.Web.GetAppCatalog();
        }

        /// <summary>
        /// See if there are installed addins with the same name and remove the other versions
        /// </summary>
        private void retractOtherVersionsInstallations(string uniqueAppTitlePart, AddinInstallationData data)
        {
            // An empty title skips retraction, so no other app is touched.
            if (!string.IsNullOrEmpty(uniqueAppTitlePart))
            {
                var appManager = this.getAppManager(data);
                AppMetadata possibleOtherVersionOfApp = null;
                try
                {
                    possibleOtherVersionOfApp = appManager.GetAvailable(data.AppCatalogToUse).FirstOrDefault(a => a.Title != null && a.Title.Contains(uniqueAppTitlePart));
                }
                catch (System.Exception e)
                {
                    Logger.ApplicationInsight.TelemetryLogger.TrackException(e, new Dictionary<string, string>()
                    {
                        [Logger.ApplicationInsight.AITelemetryData.ACTIVITY] = "retrieve_installed_package",
                        [Logger.ApplicationInsight.AITelemetryData.APP_CATALOG] = data.AppCatalogToUse.ToString()
                    });
                    // If the catalog cannot be listed, retraction is skipped and the update goes
                    // ahead.
                    return;
                }

                if (possibleOtherVersionOfApp != null)
                {
                    try
                    {
                        appManager.Retract(possibleOtherVersionOfApp, data.AppCatalogToUse);
                    }
                    catch (System.Exception e)
                    {
                        // A failed retraction is logged and ignored so the update can still go on.
                        Logger.ApplicationInsight.TelemetryLogger.TrackException(e, new Dictionary<string, string>()
                        {
                            [Logger.ApplicationInsight.AITelemetryData.ACTIVITY] = "retrieve_installed_package",
                            [Logger.ApplicationInsight.AITelemetryData.TITLE] = possibleOtherVersionOfApp.Title,
                            [Logger.ApplicationInsight.AITelemetryData.PACKAGE_VERSION] = possibleOtherVersionOfApp.InstalledVersion.Major.ToString(),
                            [Logger.ApplicationInsight.AITelemetryData.APP_CATALOG] = data.AppCatalogToUse.ToString()
                        });
                        //not  mission critical we continue. 
                    }
                }
            }
        }

        private AppManager getAppManager()
        {
            return new AppManager(Context);
        }
    }
}
