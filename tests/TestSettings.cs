using System.Runtime.CompilerServices;
using System.Web.Util;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace zenririx.Tests
{
    internal static class TestSettings
    {
        /// <summary>
        /// On Mono, the first HttpUtility call looks for a custom encoder in the web configuration, and that
        /// switches ConfigurationManager over to web.config for good (App.config settings read null after it).
        /// The default encoder is set up front, as the programs' starts do.
        /// </summary>
        [ModuleInitializer]
        internal static void UseDefaultHttpEncoder()
        {
            HttpEncoder.Current = HttpEncoder.Default;
        }
    }
}
