/*
 * Creates an HttpClient that puts the InternalApiKey app setting on every request as an SB-ApiKey
 * header. When the setting is missing or empty, no header is added.
 */
using System.Configuration;
using System.Net.Http;

namespace zenririx.PartnerPortal.Shared.HttpRequest
{
    public class InternalApiHttpClient : HttpClient
    {
        public InternalApiHttpClient()
        {
            var internalApiKey = ConfigurationManager.AppSettings["InternalApiKey"];

            if (!string.IsNullOrEmpty(internalApiKey))
            {
                // The Contains check stops a second value from being added under the same header
                // name.
                if (!this.DefaultRequestHeaders.Contains("SB-ApiKey"))
                {
                    this.DefaultRequestHeaders.Add("SB-ApiKey", internalApiKey);
                }
            }
        }
    }
}
