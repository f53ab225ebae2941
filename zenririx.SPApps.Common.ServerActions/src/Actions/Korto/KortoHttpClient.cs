/*
 * HttpClient that adds the given key as an Authorization header with the ApiKey scheme to every
 * request, for example "Authorization: ApiKey abc".
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto
{
    public class KortoHttpClient : HttpClient
    {
        public KortoHttpClient(string apiKey)
        {
            DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("ApiKey", apiKey);
        }
    }
}
