/*
 * Keeps one SharePoint list webhook subscription per client state for a change log, reusing,
 * creating or extending it as needed. Subscribe first looks up the subscription id stored on the
 * change log, then falls back to the list's subscription with the same client state, and creates a
 * new one only when neither is found; an existing one has its expiration pushed out instead. Each
 * remote call sits in a helper that blocks on the WebHookManager task, logs any failure to
 * telemetry with list and subscription details, and returns null or nothing instead of throwing,
 * so Subscribe sees failures only as missing results.
 */
using zenririx.Common.SPAccessProvider.Diagnostics;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.Common.Models;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess.Entities;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace zenririx.SPNotifications.Common.Subscriptions
{
    public class WebHooksSubscriber : BaseSubscriber
    {
        /// <summary>
        /// Handler URL sent with every add and update; it is read once in the constructor and is
        /// null when the setting is absent, since AppSettings returns null for a missing key.
        /// </summary>
        private string _notificationWebHookHandlerUrl;

        // Telemetry property names of a failed webhook call.
        private const string TelemetryMethodKey = "Method";
        private const string TelemetryListIdKey = "ListId";
        private const string TelemetrySubscriptionIdKey = "SubscriptionId";
        private const string TelemetryNewExpirationDateKey = "NewExpirationDate";


        public WebHooksSubscriber(IRetrievableConfiguration configuration, Guid listId) : base(configuration, listId)
        {
            _notificationWebHookHandlerUrl = ConfigurationManager.AppSettings[SPNotificationsConfigurationKeys.NotificationWebHookHandlerUrlConfigKey];
        }


        /// <summary>
        /// Expiration used by Subscribe for both new and renewed subscriptions: local now plus
        /// three months, converted to UTC. AddMonths clamps to the last day of the month, so 30
        /// November becomes 28 or 29 February of the next year.
        /// </summary>
        public static DateTime GenerateExpirationDate()
        {
            var expirationDate = DateTime.Now;
            //Maximun limit of subscription is 6 months. But in order to have a gap to do an unscribe-subscribe, 3 months will be set as time limit.
            expirationDate = expirationDate.AddMonths(3);

            return expirationDate.ToUniversalTime();
        }


        public override bool Subscribe(ChangeLog changeLog, string clientState)
        {
            var clientContextProvider = new ClientContextProvider(Configuration, true);
            var clientContext = clientContextProvider.GetContext();

            var listIdText = listId.ToString();
            var webHookManager = new WebHookManager(clientContext);
            SubscriptionModel webHook = null;

            // An empty or null stored id skips the direct lookup; an id that is not found or whose
            // lookup fails leaves webHook null and falls through to the client-state search.
            if (!string.IsNullOrEmpty(changeLog.WebHookId))
            {
                webHook = GetListWebHook(webHookManager, listIdText, changeLog.WebHookId);
            }

            // One subscription a client state: the list's subscription that another configuration (its own
            // change log) made with this client state is shared, as the deletes expect (a subscription stays
            // while another change log or definition still uses it).
            if (webHook == null)
            {
                webHook = GetListWebHookByClientState(webHookManager, listIdText, clientState);
                if (webHook != null)
                {
                    // Adopting the found subscription's id lets the next run fetch it directly.
                    // The change is made on the change log in memory only; nothing in this method
                    // saves it.
                    changeLog.WebHookId = webHook.Id;
                }
            }


            var expirationDate = GenerateExpirationDate();
            // Neither lookup found a subscription, so one is created; a failure inside
            // AddListWebHook arrives as null, makes Subscribe return false and leaves WebHookId
            // untouched.
            if (webHook == null)
            {
                webHook = AddListWebHook(webHookManager, listIdText, clientState, expirationDate);
                if (webHook != null)
                {
                    changeLog.WebHookId = webHook.Id;
                }
                return webHook != null;
            }
            else
            {
                // Renews the expiration and resends the URL and client state. Subscribe returns
                // true even if this update fails, because UpdateListWebHook catches and logs its
                // own errors.
                UpdateListWebHook(webHookManager, listIdText, webHook.Id, clientState, expirationDate);

                return true;
            }
        }


        /// <summary>
        /// Fetches one subscription by id. .Result blocks the caller and rethrows task failures
        /// wrapped in AggregateException; the caught exception is passed through
        /// SharePointErrorDiagnostics.Unwrap, logged with the handler URL, list and subscription
        /// id, and null is returned.
        /// </summary>
        private SubscriptionModel GetListWebHook(WebHookManager webHookManager, string listIdText, string webHookId)
        {
            SubscriptionModel returnValue = null;
            try
            {
                returnValue = webHookManager.GetListWebHookAsync(listIdText, webHookId).Result;
            }
            catch (Exception e)
            {
                var exceptionSolved = SharePointErrorDiagnostics.Unwrap(e);
                var telemetryMessage = new TelemetryInfo
                {
                    Properties = SharePointErrorDiagnostics.Build(exceptionSolved,
                        new Dictionary<string, string>
                        {
                            { TelemetryMethodKey, "WebHooksSubscriber.GetListWebHook" },
                            { SPNotificationsConfigurationKeys.NotificationWebHookHandlerUrlConfigKey, _notificationWebHookHandlerUrl },
                            { TelemetryListIdKey, listIdText },
                            { TelemetrySubscriptionIdKey, webHookId }
                        }
                    )
                };
                TelemetryLogger.TrackException(exceptionSolved, telemetryMessage);
            }
            return returnValue;
        }

        /// <summary>
        /// The list's subscription with the client state, or null (also when the listing fails).
        /// </summary>
        private SubscriptionModel GetListWebHookByClientState(WebHookManager webHookManager, string listIdText, string clientState)
        {
            try
            {
                // A null response or null Value gives null; otherwise the first subscription whose
                // ClientState equals the given one under ordinal, case-sensitive comparison wins,
                // so when several match, the earliest listed is used.
                return webHookManager.GetListWebHooksAsync(listIdText).Result?.Value?.FirstOrDefault(w => w.ClientState == clientState);
            }
            catch (Exception e)
            {
                var exceptionSolved = SharePointErrorDiagnostics.Unwrap(e);
                TelemetryLogger.TrackException(exceptionSolved, new TelemetryInfo
                {
                    Properties = SharePointErrorDiagnostics.Build(exceptionSolved, new Dictionary<string, string>
                    {
                        { TelemetryMethodKey, "WebHooksSubscriber.GetListWebHookByClientState" },
                        { TelemetryListIdKey, listIdText },
                    })
                });
                return null;
            }
        }

        /// <summary>
        /// Creates the subscription pointing at the configured handler URL and returns the created
        /// model, or null after logging when the call throws.
        /// </summary>
        private SubscriptionModel AddListWebHook(WebHookManager webHookManager, string listIdText, string clientState, DateTime expirationDate)
        {
            SubscriptionModel returnValue = null;
            try
            {
                returnValue = webHookManager.AddListWebHookAsync(listIdText, _notificationWebHookHandlerUrl, clientState, expirationDate).Result;
            }
            catch (Exception e)
            {
                var exceptionSolved = SharePointErrorDiagnostics.Unwrap(e);
                var telemetryMessage = new TelemetryInfo
                {
                    Properties = SharePointErrorDiagnostics.Build(exceptionSolved,
                        new Dictionary<string, string>
                        {
                            { TelemetryMethodKey, "WebHooksSubscriber.AddListWebHook" },
                            { SPNotificationsConfigurationKeys.NotificationWebHookHandlerUrlConfigKey, _notificationWebHookHandlerUrl },
                            { TelemetryListIdKey, listIdText },
                            { TelemetrySubscriptionIdKey, clientState }
                        }
                    )
                };
                
                TelemetryLogger.TrackException(exceptionSolved, telemetryMessage);
            }

            return returnValue;
        }

        private void UpdateListWebHook(WebHookManager webHookManager, string listIdText, string webHookId, string clientState, DateTime expirationDate)
        {
            try
            {
                // UpdateListWebHookAsync is called synchronously and returns a bool; only a true
                // result logs a tracking event, a false result is silent, and exceptions go to the
                // catch below.
                if (webHookManager.UpdateListWebHookAsync(listIdText, webHookId, _notificationWebHookHandlerUrl, clientState, expirationDate))
                {
                    var telemetryMessage = new TelemetryInfo();
                    telemetryMessage.Properties.Add(TelemetrySubscriptionIdKey, webHookId);
                    telemetryMessage.Properties.Add(TelemetryNewExpirationDateKey, expirationDate.ToString());
                    telemetryMessage.Properties.Add(SPNotificationsConfigurationKeys.NotificationWebHookHandlerUrlConfigKey, _notificationWebHookHandlerUrl);
                    telemetryMessage.Properties.Add(TelemetryListIdKey, clientState);
                    TelemetryLogger.TrackEvent("WebHooksSubscriber.UpdateListWebHook", telemetryMessage);
                }
            }
            catch (Exception e)
            {
                var exceptionSolved = SharePointErrorDiagnostics.Unwrap(e);
                var telemetryMessage = new TelemetryInfo
                {
                    Properties = SharePointErrorDiagnostics.Build(exceptionSolved,
                        new Dictionary<string, string>
                        {
                            { TelemetryMethodKey, "WebHooksSubscriber.UpdateListWebHook" },
                            { SPNotificationsConfigurationKeys.NotificationWebHookHandlerUrlConfigKey, _notificationWebHookHandlerUrl },
                            { TelemetryListIdKey, listIdText },
                            { TelemetrySubscriptionIdKey, webHookId }
                        }
                    )
                };

                TelemetryLogger.TrackException(exceptionSolved, telemetryMessage);
            }
        }
    }
}
