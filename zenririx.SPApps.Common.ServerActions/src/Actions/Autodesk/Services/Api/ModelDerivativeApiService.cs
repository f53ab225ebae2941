/*
 * Starts a Model Derivative translation job for an object. StartTranslationJob turns the object id
 * into a URN and posts the job with a bearer token from the base class's cache. It returns the
 * parsed reply.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.Autodesk.Services.Api.Models;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.Autodesk.Services.Api
{
    // Written from its caller (UploadFileToAutodeskAction): starts the Model Derivative translation of an
    // uploaded object (POST designdata/job, the object id as URL-safe base64 URN, SVF2 output, 2D and 3D views).
    public class ModelDerivativeApiService : AutodeskBaseApiService
    {
        public ModelDerivativeApiService(string clientId, string clientSecret) : base(clientId, clientSecret)
        {
        }

        public async Task<TranslationJobResponse> StartTranslationJob(string objectId)
        {
            var url = $"{ModelDerivativeApiEndpoint}/designdata/job";
            // The URN is URL-safe base64 without padding: the id "ab" encodes as YWI=, the = is
            // dropped, and any + or / becomes - or _, which gives YWI.
            var urn = Convert.ToBase64String(Encoding.UTF8.GetBytes(objectId)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var job = new
            {
                input = new { urn },
                output = new { formats = new[] { new { type = "svf2", views = new[] { "2d", "3d" } } } }
            };
            using (var client = new HttpClient())
            {
                // The token comes from the base class, which reuses its cached one, so only the
                // first call, or a call after expiry, makes an extra authentication request.
                var token = await GetTokenAsync();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var content = new StringContent(JsonConvert.SerializeObject(job), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(url, content);
                var responseContent = await response.Content.ReadAsStringAsync();
                // A non-success status throws with the reason phrase as the message.
                if (!response.IsSuccessStatusCode)
                    throw new Exception("Failed to start translation job: " + response.ReasonPhrase);
                return JsonConvert.DeserializeObject<TranslationJobResponse>(responseContent);
            }
        }
    }
}
