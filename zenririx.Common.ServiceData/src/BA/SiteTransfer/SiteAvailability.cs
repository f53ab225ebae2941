/*
 * Builds an availability record for a site from an HTTP status code and an optional string
 * dictionary of reply values. The site counts as available only when the status is exactly 200.
 * Each optional property is copied from the dictionary key of the same name.
 */
using System.Collections.Generic;

namespace zenririx.Common.ServiceData.BA.SiteTransfer
{
    public class SiteAvailability
    {
        public bool IsAvailable { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }

        public string BaseUrl { get; set; }
        public string SiteUrl { get; set; }

        public string Version { get; set; }
        public string MinSupportedSPFxVersion { get; set; }
        public string TenantId { get; set; }
        public string HttpTriggerEndPoint { get; set; }

        /// <summary>
        /// A missing key leaves its property null, and a null dictionary leaves all five optional
        /// properties null. Example: status 204 gives IsAvailable false even though it is a success
        /// code.
        /// </summary>
        public static SiteAvailability FromValues(string baseUrl, string siteUrl, int statusCode,
            IDictionary<string, string> values)
        {
            var result = new SiteAvailability
            {
                BaseUrl = baseUrl,
                SiteUrl = siteUrl,
                StatusCode = statusCode,
                IsAvailable = statusCode == 200
            };

            if (values != null)
            {
                result.Message = Read(values, "Message");
                result.Version = Read(values, "Version");
                result.MinSupportedSPFxVersion = Read(values, "MinSupportedSPFxVersion");
                result.TenantId = Read(values, "TenantId");
                result.HttpTriggerEndPoint = Read(values, "HttpTriggerEndPoint");
            }

            return result;
        }

        private static string Read(IDictionary<string, string> values, string key)
        {
            string value;
            // Lookup uses the dictionary's own comparer, so whether key case matters depends on
            // the dictionary the caller passes in.
            return values.TryGetValue(key, out value) ? value : null;
        }
    }
}
