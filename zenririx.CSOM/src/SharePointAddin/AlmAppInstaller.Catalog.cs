using OfficeDevPnP.Core.ALM;

namespace zenririx.CSOM.SharePointAddin
{
    public partial class AlmAppInstaller
    {
        /// <summary>
        /// The app manager of this context; the catalog used is named on each call by the data's scope.
        /// </summary>
        private AppManager getAppManager(AddinInstallationData data)
        {
            return new AppManager(Context);
        }
    }
}
