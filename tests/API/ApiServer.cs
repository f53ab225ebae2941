using System;
using System.Configuration;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using zenririx.Common.Queue.Managers.MSMQ;
using zenririx.Common.Queue.QueueMessage;
using zenririx.SPNotifications.API;

namespace zenririx.Tests.API
{
    /// <summary>
    /// The API in process, configured as its Application_Start does (WebApiConfig.Register: the API key filter, CORS,
    /// attribute and convention routes). Client carries the key of tests/App.config; Anonymous carries none.
    /// </summary>
    public sealed class ApiServer : IDisposable
    {
        private readonly HttpServer server;

        public ApiServer()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            config.EnsureInitialized();
            server = new HttpServer(config);
            Anonymous = new HttpClient(server, false) { BaseAddress = new Uri("http://127.0.0.1/") };
            Client = new HttpClient(server, false) { BaseAddress = new Uri("http://127.0.0.1/") };
            Client.DefaultRequestHeaders.Add("SB-ApiKey", ConfigurationManager.AppSettings["InternalApiKey"]);
        }

        public HttpClient Client { get; }
        public HttpClient Anonymous { get; }

        public static StringContent Json(object body) =>
            new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        /// <summary>Posts the body as JSON with the key and reads the answer's JSON (a ServiceResponse).</summary>
        public async Task<JObject> PostAsync(string url, object body)
        {
            var response = await Client.PostAsync(url, Json(body));
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        public async Task<JObject> GetAsync(string url) => JObject.Parse(await Client.GetStringAsync(url));

        /// <summary>Takes every message waiting on the queue (a plain name is a private queue), as the jobs read them; a
        /// sequential message gives its parts, in their order.</summary>
        public static System.Collections.Generic.List<QueueMessage> Drain(string queueName)
        {
            var manager = new MsmqQueueManager(queueName);
            var messages = new System.Collections.Generic.List<QueueMessage>();
            for (var item = manager.Receive(TimeSpan.FromSeconds(2)); item != null; item = manager.Receive(TimeSpan.FromMilliseconds(300)))
            {
                var message = JsonConvert.DeserializeObject<QueueMessage>(item.Body, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
                messages.AddRange(message is SequentialQueueMessage sequence ? sequence.Messages : new System.Collections.Generic.List<QueueMessage> { message });
            }
            return messages;
        }

        public void Dispose()
        {
            Client.Dispose();
            Anonymous.Dispose();
            server.Dispose();
        }
    }
}
