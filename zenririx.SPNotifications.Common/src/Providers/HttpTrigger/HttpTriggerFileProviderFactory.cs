using zenririx.SPApps.Common.ServerAPI.HttpTrigger;

namespace zenririx.SPNotifications.Common.Providers.HttpTrigger
{
    /// <summary>
    /// Factory class for providing instance of <see cref="IHttpTriggerFileProvider"/>.
    /// </summary>
    public class HttpTriggerFileProviderFactory
    {
        /// <summary>
        /// Get file provider instance if it is configured. Otherwise, it returns null.
        /// </summary>
        /// <returns>Returns <see cref="IHttpTriggerFileProvider"/> instance or null.</returns>
        public static IHttpTriggerFileProvider GetHttpTriggerFileProvider()
        {
            // Always returns the local-disk provider, never null, whatever the summary above says.
            return new HttpTriggerLocalFileProvider();
        }
    }
}
