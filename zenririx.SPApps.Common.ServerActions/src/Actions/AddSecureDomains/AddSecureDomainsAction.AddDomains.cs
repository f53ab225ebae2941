using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using zenririx.Common.SPAccessProvider.Http;
using zenririx.PartnerPortal.Shared.HttpRequest;
using zenririx.SPApps.Common.ServerAPI.Utilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.AddSecureDomains
{
    /// <summary>
    /// The add step of the secure domains action (its half is not in the first commit): each domain is
    /// added to the site collection's script-safe domains (HTML field security) through SharePoint's
    /// REST call <c>_api/site/CustomScriptSafeDomains/Create</c>.
    /// </summary>
    public partial class AddSecureDomainsAction
    {
        private async Task AddSecureDomainsAsync()
        {
            var uri = new Uri(UrlUtility.CombineUrl(_secureDomains.SiteUrl, "_api/site/CustomScriptSafeDomains/Create"));
            foreach (var domain in _secureDomains.Domains)
            {
                var body = JsonConvert.SerializeObject(new { parameters = new { DomainName = domain } });
                using (var request = new HttpRequestMessage(HttpMethod.Post, uri))
                {
                    request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                    using (var client = SPHttpClientProvider.CreateSharePointAPIRequestClient(request, _secureDomains.SiteUrl, ExecutionContext.ClientContext))
                    using (var response = await client.SendAsync(request))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            throw new Exception(SPRestAPIExecutor.GetErrorMessageFromResponse(await response.Content.ReadAsStringAsync()));
                        }
                    }
                }
            }
        }
    }
}
