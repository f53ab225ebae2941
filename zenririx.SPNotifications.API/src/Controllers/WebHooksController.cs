/*
 * Two HTTP endpoints live here. CheckAvailability first checks the SharePoint site and then the
 * database, and returns a success body only if both respond. The first step that fails decides
 * which error status comes back. WebHookNotification answers the webhook registration handshake by
 * echoing its token. Otherwise it reads the posted batch, logs each notification to telemetry and
 * enqueues one message per notification. The queued message carries the notification's client
 * state and is handled by the webhook data handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using zenririx.Common.Queue.QueueMessage;
using zenririx.Common.SPAccessProvider;
using zenririx.Common.SPAccessProvider.ContextProviders;
using zenririx.SPNotifications.API.Helpers;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.Common.Models;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.WebHooks;
using zenririx.SPNotifications.WebJob.QueueMessages;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;

namespace zenririx.SPNotifications.API.Controllers
{
    public class WebHooksController : ApiController
    {
        #region Public functions 

        [HttpGet, Route("api/webhooks/checkavailability"), EnableCors(origins: "*", headers: "*", methods: "GET")]
        public HttpResponseMessage CheckAvailability(string siteUrl)
        {
            // The provider is built from the caller's siteUrl, so the check runs against whatever
            // site the query string names.
            SP2019DeploymentContextProvider provider = new SP2019DeploymentContextProvider(siteUrl);
            try
            {
                using (var ctx = provider.GetContext())
                {
                    Microsoft.SharePoint.Client.Web web = ctx.Web;
                    // Only the Title is requested, so the round trip stays small but still forces
                    // authentication and a server call when the query executes.
                    ctx.Load(web, w => w.Title);
                    ctx.ExecuteQueryRetry();
                }
            }
            catch (Exception exception)
            {
                // If no realm can be resolved for the URL, the failure is reported as a network
                // problem (503). Otherwise the SharePoint error is returned as 500 with the
                // exception message.
                if (string.IsNullOrEmpty(TokenHelper.GetRealmFromTargetUrl(new Uri(siteUrl))))
                {
                    return Request.CreateErrorResponse(HttpStatusCode.ServiceUnavailable, "Network issue while connecting to SharePoint site " + siteUrl + ": " + exception.Message);
                }

                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "An error occurs while connecting to SharePoint site " + siteUrl + ": " + exception.Message);
            }

            try
            {
                // The lookup with Guid.Empty only proves the database answers. Any exception here
                // returns 500 before the success body is built.
                using (var unitOfWork = new UnitOfWork())
                {
                    var connectorSettings = unitOfWork.ConnectorSettings.GetByTenantId(Guid.Empty);
                }
            }
            catch (Exception exception)
            {
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Cannot connect to DB: " + exception.Message);
            }

            var SuccessMessage = new Dictionary<string, string>
            {
                {  "Message", "Successfully connected to Background Automation service." },
                { "Version", AssemblyVersionHelper.BackendVersion }
            };

            // A warning is added under its own key and also appended to Message. For a warning
            // "X", Message becomes "Successfully connected to Background Automation service.
            // WARNING: X".
            var configurationWarning = AppConfig.SharePointApp.ConfigurationWarning;
            if (!string.IsNullOrEmpty(configurationWarning))
            {
                SuccessMessage["Warning"] = configurationWarning;
                SuccessMessage["Message"] += " WARNING: " + configurationWarning;
            }

            return Request.CreateResponse(HttpStatusCode.OK, SuccessMessage);
        }

        [AllowAnonymous]
        [HttpPost, Route("api/webhooks/subscribe")]
        public async Task<HttpResponseMessage> WebHookNotification([FromUri(Name = "validationtoken")] string validationToken = null)
        {
            // During webhook registration the request carries a validationtoken query parameter.
            // It must be echoed back as the plain response body with 200.
            if (validationToken != null)
            {
                var response = Request.CreateResponse(HttpStatusCode.OK);
                response.Content = new StringContent(validationToken);
                return response;
            }

            // The ClientState header is read only so that it can be included in telemetry for
            // notifications whose own ClientState is empty.
            string clientStateFromHeader = "";
            if (Request.Headers.TryGetValues("ClientState", out var clientStateValues))
            {
                clientStateFromHeader = clientStateValues.FirstOrDefault() ?? string.Empty;
            }

            var content = await Request.Content.ReadAsStringAsync();

            // The body is a JSON object whose Value collection holds one entry per change
            // notification.
            var notifications = JsonConvert.DeserializeObject<ResponseModel<NotificationModel>>(content).Value;
            foreach (var notification in notifications)
            {
                string clientStateKey = notification.ClientState;

                // The message is built before the check, so a notification with an empty
                // ClientState is still queued.
                var message = new NotificationsQueueMessage
                {
                    MessageHandler = new WebHookDataMessageHandler(),
                    MessageData =
                    {
                        ["ClientStateKey"] = clientStateKey
                    }
                };

                if (string.IsNullOrEmpty(notification.ClientState))
                {
                    // The full body and headers are recorded so the missing client state can be
                    // investigated later.
                    TelemetryLogger.TrackException("ClientState is empty", new Dictionary<string, string>()
                    {
                        {"ClientStateKey", notification.ClientState },
                        { "ClientStateInHeader", clientStateFromHeader },
                        { "Content", content},
                        { "Headers", Request.Headers.ToString() }
                    });
                }
                else
                {
                    TelemetryLogger.TrackEvent("WebHookCame", new Dictionary<string, string>() {
                        {"ClientStateKey", notification.ClientState }
                    });
                }

                // A new sender is created for each notification, so every notification becomes its
                // own queue message.
                new QueueMessageSender().AddToQueue(message);
            }

            // 200 is returned once all notifications are queued. An exception in the loop stops
            // the remaining ones from being queued.
            return new HttpResponseMessage(HttpStatusCode.OK);

        }
        #endregion
    }
}
