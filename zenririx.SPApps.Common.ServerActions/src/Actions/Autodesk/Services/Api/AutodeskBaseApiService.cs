/*
 * Base of the Autodesk API clients: it builds endpoint addresses from the configured base URL, and
 * it obtains and caches a client-credentials token that subclasses put on their requests. Every
 * endpoint property reads the appSetting anew, so a missing setting throws
 * ConfigurationErrorsException when the first address is used, not at construction. GetTokenAsync
 * posts the id and secret as Basic credentials with the fixed scopes, and each instance keeps its
 * own token until shortly before it expires.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.Autodesk.Services.Api
{
    // Written from its callers (OssApiService, ModelDerivativeApiService): the Autodesk Platform Services
    // endpoints and a two-legged (client credentials) token for the client id/secret of the step.
    // The base address is the appSetting "Autodesk:ApiBaseUrl" (Autodesk's is https://developer.api.autodesk.com;
    // the tests point it at a listener on 127.0.0.1).
    public abstract class AutodeskBaseApiService
    {
        public const string ApiBaseUrlSettingKey = "Autodesk:ApiBaseUrl";
        /// <summary>
        /// Space-separated, as the scope form field takes it; the same scopes are requested
        /// whichever subclass asks for the token.
        /// </summary>
        private const string Scopes = "data:read data:write data:create bucket:read bucket:create";

        private readonly string _clientId;
        private readonly string _clientSecret;
        /// <summary>
        /// _token and _tokenExpires together form the cache; _token stays null until the first
        /// successful fetch.
        /// </summary>
        private string _token;
        private DateTime _tokenExpires;

        protected AutodeskBaseApiService(string clientId, string clientSecret)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        protected static string ApiBaseUrl
        {
            get
            {
                var url = ConfigurationManager.AppSettings[ApiBaseUrlSettingKey];
                if (string.IsNullOrWhiteSpace(url))
                    throw new ConfigurationErrorsException("The appSetting '" + ApiBaseUrlSettingKey + "' (Autodesk API address) is not set.");
                // Trailing slashes are removed so that the endpoint paths, which start with a
                // slash, join without a double slash.
                return url.TrimEnd('/');
            }
        }

        protected string AuthenticationEndpoint => ApiBaseUrl + "/authentication/v2/token";
        protected string OssApiEndpoint => ApiBaseUrl + "/oss/v2";
        protected string ModelDerivativeApiEndpoint => ApiBaseUrl + "/modelderivative/v2";

        /// <summary>A token of the client id/secret, fetched once and kept until it expires.</summary>
        protected async Task<string> GetTokenAsync()
        {
            if (_token != null && DateTime.UtcNow < _tokenExpires)
                return _token;
            using (var client = new HttpClient())
            {
                var basic = Convert.ToBase64String(Encoding.UTF8.GetBytes(_clientId + ":" + _clientSecret));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", basic);
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "grant_type", "client_credentials" },
                    { "scope", Scopes }
                });
                var response = await client.PostAsync(AuthenticationEndpoint, form);
                var content = await response.Content.ReadAsStringAsync();
                // Throws before the cache is touched, so an earlier token and its expiry stay as
                // they were.
                if (!response.IsSuccessStatusCode)
                    throw new Exception("Autodesk authentication failed: " + response.ReasonPhrase);
                var token = JsonConvert.DeserializeObject<TokenResponse>(content);
                _token = token.AccessToken;
                // The expiry is set 60 seconds early so that a token is not used right at its end:
                // expires_in 3599 keeps it for 3539 seconds, and any value at or below 60 gives
                // zero, so the next call fetches again.
                _tokenExpires = DateTime.UtcNow.AddSeconds(Math.Max(0, token.ExpiresIn - 60));
                return _token;
            }
        }

        private class TokenResponse
        {
            [JsonProperty("access_token")]
            public string AccessToken { get; set; }

            [JsonProperty("expires_in")]
            public int ExpiresIn { get; set; }
        }
    }
}
