/*
 * Reports an app instance's installation state. The constructor stores the client context and the
 * instance id, and fixes which AppInstanceStatus values count as errors and which as still in
 * progress. LoadStatus then fetches the instance's Status and InError together with its error
 * details in one ExecuteQuery, stores them in App and Errors, and passes the status to SetStatus.
 */
using Microsoft.SharePoint.Client;
using System;

namespace zenririx.CSOM.SharePointAddin
{
    public partial class AppInstallationStatusProvider
    {
        public AppInstallationStatusProvider(ClientContext context, Guid appInstanceId)
        {
            this.context = context;
            this.SetAppInstanceId(appInstanceId);
            this.errorStatusCodes = new[] { AppInstanceStatus.InvalidStatus, AppInstanceStatus.Canceling, AppInstanceStatus.UpgradeCanceling, AppInstanceStatus.RestoreCanceling };
            this.inProcessStatusCodes = new[] { AppInstanceStatus.Installing, AppInstanceStatus.Uninstalling, AppInstanceStatus.Initialized, AppInstanceStatus.Restoring };
        }

        /// <summary>
        /// Loads the app instance, its status and its error details in one round trip.
        /// </summary>
        private void LoadStatus()
        {
            var instance = this.context.Web.GetAppInstanceById(this.AppInstanceId);
            this.context.Load(instance, a => a.Status, a => a.InError);
            var errorDetails = instance.GetErrorDetails();
            this.context.Load(errorDetails);
            this.context.ExecuteQuery();

            // App and Errors are set only after ExecuteQuery returns, so a failed query leaves
            // their previous values in place.
            this.App = instance;
            this.Errors = errorDetails;
            this.SetStatus(instance.Status);
        }
    }
}
