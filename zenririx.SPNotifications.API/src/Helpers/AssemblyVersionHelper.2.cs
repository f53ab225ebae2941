/*
 * Reads version data from the executing assembly's attributes once, during type initialization.
 * Either value is null when its attribute, or the metadata entry with that key, is absent.
 */
using System.Linq;
using System.Reflection;

namespace zenririx.SPNotifications.API.Helpers
{
    public class AssemblyVersionHelper
    {
        public static readonly string BackendVersion =
            Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;

        public static readonly string MinSupportedSPFxVersion =
            Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(a => a.Key == "MinSupportedSPFxVersion")?.Value;
    }
}
