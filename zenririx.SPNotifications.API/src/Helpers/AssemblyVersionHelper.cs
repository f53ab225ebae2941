/*
 * Exposes two values read once from the running assembly's attributes when the class is first
 * used: its file version and the metadata value stored under the key MinSupportedSPFxVersion.
 * Either one is null when its attribute is missing.
 */
using System;
using System.Linq;
using System.Reflection;

namespace zenririx.SPNotifications.API.Helpers
{
    public class AssemblyVersionHelper
    {
        public static readonly string BackendVersion = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;

        public static readonly string MinSupportedSPFxVersion = Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "MinSupportedSPFxVersion")?.Value;
    }
}
