using OfficeDevPnP.Core.Enums;

namespace zenririx.CSOM.SharePointAddin
{
    /// <summary>
    /// Input for installing an app package into the site collection or tenant app catalog.
    /// </summary>
    public class AddinInstallationData
    {
        /// <summary>
        /// Name of the package with extension
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// The file content of the package converted to a byte array.
        /// </summary>
        public byte[] AppBytes { get; set; }
        /// <summary>
        /// Set to true to upload package from .sppkg format with SharePoint Add-in features
        /// </summary>
        public bool SkipFeatureDeployment { get; set; }
        /// <summary>
        /// Indicates whether to install the App to the Site Collection App Catalog or the Tenant App Catalog
        /// </summary>
        public AppCatalogScope AppCatalogToUse { get; set; }
        /// <summary>
        /// Indicates whether to install the App to the Site Collection App Catalog or the Tenant App Catalog
        /// </summary>
        public bool UseSiteCollectionAppCatalog
        {
            // This bool is another view of AppCatalogToUse; setting false selects the tenant
            // catalog.
            get { return AppCatalogToUse == AppCatalogScope.Sitecollection; }
            set { AppCatalogToUse = value ? AppCatalogScope.Sitecollection : AppCatalogScope.Tenant; }
        }

        /// <summary>
        /// Feature deployment is skipped by default, which Update depends on.
        /// </summary>
        public AddinInstallationData()
        {
            //As for now all installations are happening with appcatalog deployment so this can stay. 
            this.SkipFeatureDeployment = true;
        }
    }
}
