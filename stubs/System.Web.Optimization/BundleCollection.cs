// Stands in for System.Web.Optimization (package Microsoft.AspNet.Web.Optimization, not served by NuGet here): the
// API names only the type BundleCollection (BundleConfig.RegisterBundles registers no bundles), so the stand-in is
// that collection and nothing more.
using System.Collections.ObjectModel;

namespace System.Web.Optimization
{
    public class BundleCollection : Collection<object>
    {
    }
}
