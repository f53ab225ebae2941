using System.Web;
using System.Web.Optimization;
 
namespace zenririx.SPNotifications.API
{
    /// <summary>
    /// Startup hook for bundle registration; registers no bundles, so the collection stays
    /// unchanged.
    /// </summary>
    public class BundleConfig
    {
        // For more information on bundling, visit http://go.microsoft.com/fwlink/?LinkId=301862
        public static void RegisterBundles(BundleCollection bundles)
        {
 
        }
    }
}
