/*
 * Serves Web API maintenance endpoints for a SharePoint background automation service. Two
 * endpoints list a solution's configurations for a web, and one reports whether any accelerators
 * exist. The other two are connection diagnostics. CheckAvailability loads the site through the
 * deployment context, then touches the database, and stops at the first failure with an error
 * response. CheckPermissions collects identity, permission and configuration facts into one string
 * dictionary. When a list is given, it also adds and then deletes throwaway event receivers and a
 * webhook over CSOM and REST. Each probe writes its outcome under its own key prefix instead of
 * throwing, so one failed probe never hides the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using zenririx.SPNotifications.DataAccess;
using zenririx.Common.ServiceData;
using zenririx.Common.ServiceData.BA.Maintenance;
using zenririx.SPNotifications.DataAccess.Providers;
using zenririx.SPApps.Common.ServerUtilities.Extensions;
using zenririx.Common.SPAccessProvider.ContextProviders;
using zenririx.Common.SPAccessProvider;
using zenririx.Common.SPAccessProvider.Diagnostics;
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.API.Helpers;
using zenririx.SPNotifications.API.Providers;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Providers;
using System.Net.Http.Headers;
using System.Configuration;

namespace zenririx.SPNotifications.API.Controllers
{
    /// <summary>
    /// Applies to every action: any origin, header and method. CheckAvailability and
    /// CheckPermissions narrow the method to GET with their own attribute.
    /// </summary>
    [EnableCors("*","*", "*")]
    public class MaintenanceController : ApiController
    {
        /// <summary>
        /// Both event receiver probes, CSOM and REST, register with this sequence number, so the
        /// two registrations differ only in the channel used.
        /// </summary>
        private const int ProbeSequenceNumber = 30000;

        /// <summary>
        /// Joined with the site authority and the realm to form the audience of a directly minted
        /// token in MintS2SAppOnlyToken.
        /// </summary>
        private const string SharePointPrincipalId = "00000003-0000-0ff1-ce00-000000000000";

        /// <summary>
        /// Returns scheduled actions, triggered actions and calculations for one solution and web,
        /// each mapped to a maintenance DTO. The result is wrapped in a ServiceResponse.
        /// </summary>
        [HttpGet]
        [Route("api/maintenance/configurations/{solutionId}")]
        public IHttpActionResult GetConfigurations(Guid solutionId, string webUrl)
        {
            webUrl.ArgumentNotNull(nameof(webUrl));

            // All three lookups below use this normalized URL rather than the caller's string, so
            // they match on one form of it.
            webUrl = SiteUrlNormalizer.NormalizeSiteUrl(webUrl, solutionId);

            MaintenanceAllConfigurationsDTO result = new MaintenanceAllConfigurationsDTO();
            //SA
            using (var unitOfWork = new UnitOfWork())
            {
                // Filtered by both solution and web, so configurations of the same solution on
                // other webs are not returned.
                var scheduledActions = unitOfWork.ScheduledActionsRepository.GetBySolutionIdAndWebUrl(solutionId, webUrl);

                // State and HasErrors come from ConfigurationStateProvider, using the disabled
                // flag and the stored Info text. Description turns the cron text into a "Schedule:
                // ..." label.
                result.ScheduledActions = scheduledActions.Select(sa => new MaintenanceSADTO
                {
                    Id = sa.Id,
                    Name = sa.Title,
                    Description = $"Schedule: {sa.CronHumanText}",
                    ListUrl = sa.TargetListUrl,
                    Disabled = sa.Disabled,
                    State = ConfigurationStateProvider.GetEnumValue(sa.Disabled, sa.Info),
                    HasErrors = ConfigurationStateProvider.HasErrors(sa.Info)
                }).ToList();

                //TA
                var triggeredActions = unitOfWork.TriggeredActionsRepository.GetBySolutionIdAndWebUrl(solutionId, webUrl);
                // Unlike scheduled actions, each entry carries the raw trigger in TriggerType
                // beside its display string in Description, and also carries ReferenceId.
                result.TriggeredActions = triggeredActions.Select(ta => new MaintenanceTADTO
                {
                    Id = ta.Id,
                    Name = ta.Title,
                    Description = $"Trigger: {TriggerTypeConvertHelper.ConvertToDisplayString(ta.Trigger)}",
                    ReferenceId = ta.ReferenceId,
                    ListUrl = ta.TargetListUrl,
                    Disabled = ta.Disabled,
                    TriggerType = ta.Trigger,
                    State = ConfigurationStateProvider.GetEnumValue(ta.Disabled, ta.Info),
                    HasErrors = ConfigurationStateProvider.HasErrors(ta.Info)
                }).ToList();
            }

            //Calculations
            using (var provider = new GlobalConfigurationProvider())
            {
                // Calculations come from a separate provider opened after the unit of work is
                // disposed. Their Name is the field name and their state text is StateInfo rather
                // than Info.
                var calculations = provider.GetAllConfigurationsForSolution(solutionId, webUrl);

                result.Calculations = calculations.Select(calc => new MaintenanceCalculationDTO
                {
                    CalculationId = calc.CalculationId,
                    Name = calc.FieldName,
                    ListUrl = calc.ListUrl,
                    Disabled = calc.Disabled,
                    CalculationType = calc.CalculationType,
                    State = ConfigurationStateProvider.GetEnumValue(calc.Disabled, calc.StateInfo),
                    HasErrors = ConfigurationStateProvider.HasErrors(calc.StateInfo)
                }).ToList();
            }
            // Only Result is set on the wrapper; every other member of ServiceResponse keeps its
            // default.
            ServiceResponse<MaintenanceAllConfigurationsDTO> response = new ServiceResponse<MaintenanceAllConfigurationsDTO>
            {
                Result = result
            };
            return Ok(response);

        }


        /// <summary>
        /// Answers true only when AcceleratorsProvider reports at least one accelerator. webUrl is
        /// passed as given, without the normalization GetConfigurations applies.
        /// </summary>
        [HttpGet]
        [Route("api/maintenance/hasconfigurations/{solutionId}")]
        public IHttpActionResult HasConfigurations(Guid solutionId, string webUrl)
        {
            webUrl.ArgumentNotNull(nameof(webUrl));

            // Starts false, so a solution with no accelerators yields false.
            bool hasAccelerators = false;
            AcceleratorsProvider acceleratorsProvider = new AcceleratorsProvider(solutionId, webUrl);
            if (acceleratorsProvider.HasAnyAccelerator())
            {
                hasAccelerators = true;
            }

            // Returned as a bare boolean, not wrapped in a ServiceResponse like GetConfigurations.
            return Ok(hasAccelerators);
        }

        /// <summary>
        /// Looks up the site with the identity the service runs under and returns an error response when that fails, so the admin sees why.
        /// </summary>
        /// <param name="siteUrl">Site to look up with the application identity.</param>
        [HttpGet]
        [Route("api/maintenance/checkavailability")]
        [EnableCors("*", "*", "GET")]
        public HttpResponseMessage CheckAvailability(string siteUrl)
        {
            // The first round trip to SharePoint is the availability test itself: any failure in
            // creating the context, loading the title or reading the realm ends in the catch
            // below.
            var contextProvider = new SP2019DeploymentContextProvider(siteUrl);
            // Only set after a successful load. Every error path returns before the success
            // payload is built, so the reported TenantId always comes from a working connection.
            string tenantId = "";
            try
            {
                using (ClientContext clientContext = contextProvider.GetContext())
                {
                    Web web = clientContext.Web;

                    // Only the title is requested, which keeps the round trip as small as possible
                    // while still proving read access.
                    clientContext.Load(web, w => w.Title);
                    clientContext.ExecuteQueryRetry();

                    // The realm SharePoint reports for the site is returned to the caller as
                    // TenantId.
                    tenantId = TokenHelper.GetRealmFromTargetUrl(new Uri(siteUrl));
                }
            }
            catch (Exception ex)
            {
                // The telemetry records the site and the credential mode, so a failure can be
                // matched to the configuration it ran under.
                TelemetryLogger.TrackException(ex, SharePointErrorDiagnostics.Build(ex, new Dictionary<string, string>
                {
                    { "SiteUrl", siteUrl },
                    { "UseDefaultNetworkCredentials", SP2019DeploymentContextProvider.UseDefaultCredentials.ToString() }
                }));

                var message = SharePointErrorDiagnostics.Flatten(ex);
                // The realm is asked for again to tell the two failure kinds apart. An empty realm
                // gives 503 with a network wording. A realm that comes back, though the load
                // failed, gives 500 with a connection wording.
                if (string.IsNullOrEmpty(TokenHelper.GetRealmFromTargetUrl(new Uri(siteUrl))))
                {
                    return Request.CreateErrorResponse(HttpStatusCode.ServiceUnavailable, $"Network issue while connecting the Background Automation Service to SharePoint site {siteUrl}: {message}");
                }
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, $"Connection error for Background Automation Service while connecting to SharePoint site {siteUrl}: {message}");
            }

            //test connecting to DB to see if DB is configured properly
            try
            {
                using (UnitOfWork unitOfWork = new UnitOfWork())
                {
                    // Only whether this call throws matters; its result is discarded. It runs
                    // after the SharePoint check, so a database problem is reported only when
                    // SharePoint was reachable.
                    unitOfWork.ConnectorSettings.GetByTenantId(Guid.Empty);
                }
            }
            catch (Exception ex2)
            {
                TelemetryLogger.TrackException(ex2, new Dictionary<string, string>
                {
                    { "Step", "Connecting to DB" }
                });
                // Unlike the SharePoint branch, the message carries only the outer exception's
                // Message, not the flattened chain.
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, $"Cannot connect to DB: {ex2.Message}");
            }


            // Success payload: a message, the backend version, the minimum supported client
            // version and the realm read above.
            Dictionary<string, string> dResult = new Dictionary<string, string>
            {
                { "Message", $"Successfully connected to Background Automation service." },
                { "Version", AssemblyVersionHelper.BackendVersion },
                { "MinSupportedSPFxVersion", AssemblyVersionHelper.MinSupportedSPFxVersion },
                { "TenantId", tenantId }
            };

            // A configuration warning is both stored under its own key and appended to Message.
            // For example, warning W makes Message end with " WARNING: W", so a client that shows
            // only Message still sees it.
            string warning = AppConfig.SharePointApp.ConfigurationWarning;
            if (!string.IsNullOrEmpty(warning))
            {
                dResult["Warning"] = warning;
                dResult["Message"] = $"{dResult["Message"]} WARNING: {warning}";
            }

            return Request.CreateResponse(HttpStatusCode.OK, dResult);
        }

        /// <summary>
        /// Reports the identity and rights the service holds on the site and, when a list is given, tests the rights to register event receivers and webhooks on it by adding and removing throwaway registrations.
        /// </summary>
        /// <param name="siteUrl">Site to test against with the application identity.</param>
        /// <param name="listId">List to register the probe event receivers and webhook on.</param>
        /// <param name="useAppContext">False to exercise the Windows credential the SPAccessProvider uses instead of the application identity.</param>
        [HttpGet]
        [Route("api/maintenance/checkpermissions")]
        [EnableCors("*", "*", "GET")]
        public HttpResponseMessage CheckPermissions(string siteUrl, Guid? listId = null, bool useAppContext = true)
        {
            // Builds one flat dictionary of diagnostics and returns it with no-cache headers: 200
            // when the site could be read, otherwise 500 with whatever was gathered before the
            // failure.
            siteUrl.ArgumentNotNull(nameof(siteUrl));

            // Read here only for the report; each probe reads the setting again itself.
            string probeEndPoint = ConfigurationManager.AppSettings["ReceiverEndPoint"];
            // Configuration facts go in first, so they are present even when the SharePoint calls
            // below fail.
            Dictionary<string, string> result = new Dictionary<string, string>
            {
                { "SiteUrl", siteUrl },
                { "UseDefaultNetworkCredentials", SP2019DeploymentContextProvider.UseDefaultCredentials.ToString() },
                { "UseAppContext", useAppContext.ToString() },
                //echoed back so they can be checked on the SharePoint side: SharePoint registers the webhook itself and will not catch a host name mismatch
                { "WebHookEndPoint", ConfigurationManager.AppSettings["WebHookEndPoint"] ?? "(not configured)" },
                { "ReceiverEndPoint", probeEndPoint ?? "(not configured)" },
                { "AppIdentityConfigured", AppConfig.SharePointApp.IsConfigured.ToString() }
            };
            // The warning is reported as its own key only, not merged into a message as in
            // CheckAvailability.
            string appWarning = AppConfig.SharePointApp.ConfigurationWarning;
            if (!string.IsNullOrEmpty(appWarning))
            {
                result["Warning"] = appWarning;
            }

            try
            {
                using (ClientContext clientContext = new SP2019DeploymentContextProvider(siteUrl).GetContext())
                {
                    Web web = clientContext.Web;
                    // Title, URL and effective base permissions are batched into one request and
                    // sent by the following ExecuteQueryRetry call.
                    clientContext.Load(web, w => w.Title, w => w.Url, w => w.EffectiveBasePermissions);
                    clientContext.ExecuteQueryRetry();

                    // Read only after a query has run, since the version is filled from a server
                    // response. It is reported as "(not reported)" when absent.
                    result["SharePointServerLibraryVersion"] = clientContext.ServerLibraryVersion != null
                        ? clientContext.ServerLibraryVersion.ToString()
                        : "(not reported)";

                    // The current user is loaded in a separate query. If that query fails, the
                    // permission data already loaded is kept, and the catch records the error
                    // instead of ending the check.
                    User currentUser = web.CurrentUser;
                    try
                    {
                        clientContext.Load(currentUser, u => u.LoginName, u => u.Title, u => u.IsSiteAdmin);
                        clientContext.ExecuteQueryRetry();

                        result["EffectiveLoginName"] = currentUser.LoginName;
                        result["EffectiveUserTitle"] = currentUser.Title;
                        result["IsSiteCollectionAdministrator"] = currentUser.IsSiteAdmin.ToString();
                    }
                    catch (Exception ex)
                    {
                        //A current user that cannot be loaded must not fail the whole check.
                        result["EffectiveLoginName"] = "(unavailable)";
                        result["CurrentUserLoadError"] = SharePointErrorDiagnostics.Flatten(ex);
                    }

                    // The permissions were fetched with the web above, so these Has checks run
                    // locally without another round trip.
                    var permissions = web.EffectiveBasePermissions;
                    result["HasManageWeb"] = permissions.Has(PermissionKind.ManageWeb).ToString();
                    result["HasManageLists"] = permissions.Has(PermissionKind.ManageLists).ToString();
                    result["HasAddAndCustomizePages"] = permissions.Has(PermissionKind.AddAndCustomizePages).ToString();

                    //The probes below need a list.
                    if (listId.HasValue)
                    {
                        // The CSOM probe reuses this clientContext, so it runs only when the
                        // caller opts out of the application identity with useAppContext=false.
                        // Otherwise it is marked SKIPPED.
                        if (useAppContext)
                        {
                            result["EventReceiver.CSOM.Add"] = "SKIPPED - this probe uses Windows credentials, not the application identity. Add useAppContext=false to exercise it.";
                        }
                        else
                        {
                            // Receives the same context that loaded the web, so the probe uses
                            // that context's credentials.
                            ProbeEventReceiverViaCsom(clientContext, listId.Value, result);
                        }
                        // Both REST probes run on every request that names a list, and each uses
                        // useAppContext to choose its own identity. Each catches its own errors
                        // and records them in the result.
                        ProbeEventReceiverViaRest(siteUrl, listId.Value, useAppContext, result);
                        ProbeWebHookViaRest(siteUrl, listId.Value, useAppContext, result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only by failures before or around the probes: creating the context, the
                // first load, or the permission checks. Every probe catches its own exceptions.
                TelemetryLogger.TrackException(ex, SharePointErrorDiagnostics.Build(ex, new Dictionary<string, string>
                {
                    { "Step", "CheckPermissions" },
                    { "SiteUrl", siteUrl },
                    { "UseDefaultNetworkCredentials", SP2019DeploymentContextProvider.UseDefaultCredentials.ToString() }
                }));

                result["Error"] = SharePointErrorDiagnostics.Flatten(ex);
                // The result still holds every key set before the failure, plus Error.
                return CreateNoCacheResponse(HttpStatusCode.InternalServerError, result);
            }

            return CreateNoCacheResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Creates a response that browsers and proxies must not cache, so every diagnostic run shows a fresh result.
        /// </summary>
        private HttpResponseMessage CreateNoCacheResponse(HttpStatusCode statusCode, Dictionary<string, string> result)
        {
            HttpResponseMessage response = Request.CreateResponse(statusCode, result);
            response.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true, MustRevalidate = true, MaxAge = TimeSpan.Zero };
            // Provided to proxies that predate Cache-Control
            response.Headers.Pragma.Add(new NameValueHeaderValue("no-cache"));
            // In System.Net.Http, Expires is a content header, so it can only be set when the
            // response has a body.
            if (response.Content != null)
            {
                response.Content.Headers.Expires = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
            }
            return response;
        }

        /// <summary>
        /// Registers and removes a throwaway event receiver over CSOM rather than registering the real one, so running the check leaves nothing behind.
        /// </summary>
        private void ProbeEventReceiverViaCsom(ClientContext clientContext, Guid listId, Dictionary<string, string> result)
        {
            // The name is recorded before anything is sent, so it is known even if registration or
            // deletion fails partway.
            string receiverName = NewProbeName();
            string energyEndPoint = ConfigurationManager.AppSettings["ReceiverEndPoint"];
            result["EventReceiver.CSOM.ReceiverName"] = receiverName;

            EventReceiverDefinition receiver;
            try
            {
                // Add only queues the registration. Loading ReceiverId joins it to the same batch,
                // and the single ExecuteQueryRetry sends both, so the id is available once it
                // returns.
                receiver = clientContext.Web.Lists.GetById(listId).EventReceivers.Add(new EventReceiverDefinitionCreationInformation
                {
                    EventType = EventReceiverType.ItemAdded,
                    ReceiverName = receiverName,
                    ReceiverUrl = energyEndPoint,
                    SequenceNumber = ProbeSequenceNumber,
                    Synchronization = EventReceiverSynchronization.Asynchronous
                });
                clientContext.Load(receiver, r => r.ReceiverId);
                clientContext.ExecuteQueryRetry();

                result["EventReceiver.CSOM.Add"] = "OK";
                result["EventReceiver.CSOM.ReceiverId"] = receiver.ReceiverId.ToString();
            }
            catch (Exception ex)
            {
                var probeDiagnostics = SharePointErrorDiagnostics.Build(ex, new Dictionary<string, string>
                {
                    { "Step", "Probe event receiver registration over CSOM" },
                    { "ListId", listId.ToString() },
                    { "ReceiverUrl", energyEndPoint }
                });
                TelemetryLogger.TrackException(ex, probeDiagnostics);

                result["EventReceiver.CSOM.Add"] = "FAILED";
                result["EventReceiver.CSOM.Error"] = SharePointErrorDiagnostics.Flatten(ex);
                // The correlation id is copied only when SharePointErrorDiagnostics.Build
                // extracted one from the exception.
                if (probeDiagnostics.TryGetValue("SPServerErrorTraceCorrelationId", out string correlationId))
                {
                    result["EventReceiver.CSOM.SPCorrelationId"] = correlationId;
                }
                // Nothing was created, so there is nothing to delete.
                return;
            }

            try
            {
                // DeleteObject is queued and then sent. If it fails, the name and list are
                // reported so the leftover receiver can be removed by hand.
                receiver.DeleteObject();
                clientContext.ExecuteQueryRetry();
                result["EventReceiver.CSOM.Delete"] = "OK";
            }
            catch (Exception ex)
            {
                result["EventReceiver.CSOM.Delete"] = "FAILED";
                result["EventReceiver.CSOM.DeleteError"] = $"'{receiverName}' could not be removed and must be deleted " +
                    $"by hand from list {listId}: {SharePointErrorDiagnostics.Flatten(ex)}";
            }
        }

        /// <summary>
        /// Registers and removes a throwaway event receiver over REST. The REST write needs its own X-RequestDigest, so SharePoint is asked for it first.
        /// </summary>
        private void ProbeEventReceiverViaRest(string siteUrl, Guid listId, bool useAppContext, Dictionary<string, string> result)
        {
            // Same add-then-delete flow as the CSOM probe, but over plain HTTP against the list's
            // EventReceivers collection. It needs a form digest and, for the application identity,
            // a bearer token.
            string receiverName = NewProbeName();
            string energyEndPoint = ConfigurationManager.AppSettings["ReceiverEndPoint"];
            // The trailing slash is trimmed so the path joins cleanly. The list is addressed as
            // lists(guid'id'), and the delete below appends (guid'receiverId') to this same URL.
            string collectionUrl = $"{siteUrl.TrimEnd('/')}/_api/web/lists(guid'{listId}')/EventReceivers";
            result["EventReceiver.REST.ReceiverName"] = receiverName;

            try
            {
                // On failure TryPrepareRestWrite has already written Add and Error under this
                // prefix, so returning is enough.
                if (!TryPrepareRestWrite(siteUrl, useAppContext, "EventReceiver.REST.", result, out string requestDigest, out string bearerToken))
                {
                    return;
                }

                using (var httpClient = CreateWriteClient(useAppContext, bearerToken))
                {
                    // The verbose OData body names its entity type in __metadata, and the enum
                    // values are sent as their integers.
                    string payload = Newtonsoft.Json.JsonConvert.SerializeObject(new Newtonsoft.Json.Linq.JObject
                    {
                        ["__metadata"] = new Newtonsoft.Json.Linq.JObject { ["type"] = "SP.EventReceiverDefinition" },
                        ["ReceiverName"] = receiverName,
                        ["ReceiverUrl"] = energyEndPoint,
                        ["EventType"] = (int)EventReceiverType.ItemAdded,
                        ["SequenceNumber"] = ProbeSequenceNumber,
                        ["Synchronization"] = (int)EventReceiverSynchronization.Asynchronous
                    });

                    var addRequest = new HttpRequestMessage(HttpMethod.Post, collectionUrl);
                    // The verbose Accept header makes SharePoint wrap the created entity in "d",
                    // which the ReceiverId lookup below depends on.
                    addRequest.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json;odata=verbose"));
                    addRequest.Headers.Add("X-RequestDigest", requestDigest);
                    addRequest.Content = new StringContent(payload, System.Text.Encoding.UTF8);
                    addRequest.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json;odata=verbose");

                    // The asynchronous send is blocked on synchronously because this action is
                    // synchronous.
                    var addResponse = httpClient.SendAsync(addRequest).GetAwaiter().GetResult();
                    string addBody = addResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // Status and request GUID are recorded whether or not the add succeeded, so a
                    // rejected request can be traced on the SharePoint side.
                    result["EventReceiver.REST.Status"] = $"{(int)addResponse.StatusCode} {addResponse.ReasonPhrase}";
                    AddResponseHeader(result, addResponse, "SPRequestGuid", "EventReceiver.REST.SPRequestGuid");

                    if (!addResponse.IsSuccessStatusCode)
                    {
                        result["EventReceiver.REST.Add"] = "FAILED";
                        // The failure body is capped at 2000 characters by TruncateForProbe.
                        result["EventReceiver.REST.Error"] = TruncateForProbe(addBody);
                        return;
                    }

                    result["EventReceiver.REST.Add"] = "OK";

                    //Without the id there is nothing to delete by, so the registration has to be called out loud rather than left behind silently.
                    string receiverId = Newtonsoft.Json.Linq.JObject.Parse(addBody).SelectToken("d.ReceiverId")?.ToString();
                    if (string.IsNullOrEmpty(receiverId))
                    {
                        result["EventReceiver.REST.Delete"] = "SKIPPED";
                        result["EventReceiver.REST.DeleteError"] = $"'{receiverName}' was created but its id could not be " +
                            $"read from the response, so it is still on list {listId} and must be removed by hand.";
                        return;
                    }
                    result["EventReceiver.REST.ReceiverId"] = receiverId;

                    // The receiver is deleted by id from the same collection, using the digest
                    // fetched earlier.
                    var deleteRequest = new HttpRequestMessage(HttpMethod.Delete, $"{collectionUrl}(guid'{receiverId}')");
                    deleteRequest.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json;odata=verbose"));
                    deleteRequest.Headers.Add("X-RequestDigest", requestDigest);
                    // IF-MATCH * deletes whatever version is current, so no ETag has to be read
                    // first.
                    deleteRequest.Headers.Add("IF-MATCH", "*");

                    var deleteResponse = httpClient.SendAsync(deleteRequest).GetAwaiter().GetResult();
                    result["EventReceiver.REST.Delete"] = deleteResponse.IsSuccessStatusCode ? "OK" : "FAILED";
                    if (!deleteResponse.IsSuccessStatusCode)
                    {
                        string deleteBody = deleteResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        result["EventReceiver.REST.DeleteError"] = $"'{receiverName}' (id {receiverId}) is still on list " +
                            $"{listId}. StatusCode:{(int)deleteResponse.StatusCode}. " + TruncateForProbe(deleteBody);
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers network failures, digest fetch exceptions and parse errors. It overwrites
                // Add with FAILED whatever had been recorded before.
                TelemetryLogger.TrackException(ex, SharePointErrorDiagnostics.Build(ex, new Dictionary<string, string>
                {
                    { "Step", "Probe event receiver registration over REST" },
                    { "ListId", listId.ToString() },
                    { "ReceiverUrl", energyEndPoint }
                }));

                result["EventReceiver.REST.Add"] = "FAILED";
                result["EventReceiver.REST.Error"] = SharePointErrorDiagnostics.Flatten(ex);
            }
        }

        /// <summary>
        /// Registers and removes a throwaway SharePoint list webhook subscription over REST. SharePoint validates the notification URL when the subscription is added, so this also shows whether that address can receive a webhook.
        /// </summary>
        private void ProbeWebHookViaRest(string siteUrl, Guid listId, bool useAppContext, Dictionary<string, string> result)
        {
            // Unlike the event receiver probes, a missing endpoint is caught before any request is
            // made.
            string notificationUrl = ConfigurationManager.AppSettings["WebHookEndPoint"];
            // A fresh random client state is sent with the subscription and recorded in the
            // result, whether or not the probe runs.
            string clientState = Guid.NewGuid().ToString();
            // This list URL is sent as the subscription's resource, and the subscriptions
            // collection hangs off it. Here the list is addressed as lists('id') rather than
            // lists(guid'id').
            string listRestUrl = $"{siteUrl.TrimEnd('/')}/_api/web/lists('{listId}')";
            string subscriptionsUrl = $"{listRestUrl}/subscriptions";
            result["WebHook.REST.ClientState"] = clientState;

            if (string.IsNullOrEmpty(notificationUrl))
            {
                result["WebHook.REST.Add"] = "SKIPPED";
                result["WebHook.REST.Error"] = "WebHookEndPoint is not configured.";
                return;
            }

            try
            {
                if (!TryPrepareRestWrite(siteUrl, useAppContext, "WebHook.REST.", result, out string requestDigest, out string bearerToken))
                {
                    return;
                }

                using (var httpClient = CreateWriteClient(useAppContext, bearerToken))
                {
                    // Plain JSON with no __metadata. The expiration is three months from the
                    // current UTC time.
                    string payload = Newtonsoft.Json.JsonConvert.SerializeObject(new Newtonsoft.Json.Linq.JObject
                    {
                        ["resource"] = listRestUrl,
                        ["notificationUrl"] = notificationUrl,
                        ["expirationDateTime"] = DateTime.UtcNow.AddMonths(3),
                        ["clientState"] = clientState
                    });

                    var addRequest = new HttpRequestMessage(HttpMethod.Post, subscriptionsUrl);
                    // Plain application/json is requested, so the response may come back flat
                    // rather than wrapped in "d". The id lookup below tries both shapes.
                    addRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    addRequest.Headers.Add("X-RequestDigest", requestDigest);
                    addRequest.Content = new StringContent(payload, System.Text.Encoding.UTF8, "application/json");

                    var addResponse = httpClient.SendAsync(addRequest).GetAwaiter().GetResult();
                    string addBody = addResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    result["WebHook.REST.Status"] = $"{(int)addResponse.StatusCode} {addResponse.ReasonPhrase}";
                    AddResponseHeader(result, addResponse, "SPRequestGuid", "WebHook.REST.SPRequestGuid");

                    if (!addResponse.IsSuccessStatusCode)
                    {
                        result["WebHook.REST.Add"] = "FAILED";
                        result["WebHook.REST.Error"] = TruncateForProbe(addBody);
                        // Added only when the add fails, whatever the body says. The text
                        // describes one common cause rather than the detected one.
                        result["WebHook.REST.Hint"] = "A \"Failed to validate the notification URL\" here usually means SharePoint blocked its own outbound " +
                            "validation call: the farm properties DisableIntranetCalls / DisableIntranetCallsFromApps block intranet addresses by default. " +
                            "That is an SSRF protection - weigh it before relaxing it.";
                        return;
                    }

                    result["WebHook.REST.Add"] = "OK";

                    Newtonsoft.Json.Linq.JObject subscription = Newtonsoft.Json.Linq.JObject.Parse(addBody);
                    // The id is tried as d.id, then top-level id, then Id, covering the verbose
                    // and flat shapes and a capitalized key.
                    string subscriptionId = (subscription.SelectToken("d.id") ?? subscription["id"] ?? subscription["Id"])?.ToString();
                    if (string.IsNullOrEmpty(subscriptionId))
                    {
                        result["WebHook.REST.Delete"] = "SKIPPED";
                        result["WebHook.REST.DeleteError"] = $"The subscription was created but its id could not " +
                            $"be read, so it is still active on list {listId} and must be removed by hand.";
                        return;
                    }
                    result["WebHook.REST.SubscriptionId"] = subscriptionId;

                    // The subscription is deleted by id with the same digest. IF-MATCH * skips the
                    // ETag check.
                    var deleteRequest = new HttpRequestMessage(HttpMethod.Delete, $"{subscriptionsUrl}('{subscriptionId}')");
                    deleteRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    deleteRequest.Headers.Add("X-RequestDigest", requestDigest);
                    deleteRequest.Headers.Add("IF-MATCH", "*");

                    var deleteResponse = httpClient.SendAsync(deleteRequest).GetAwaiter().GetResult();
                    result["WebHook.REST.Delete"] = deleteResponse.IsSuccessStatusCode ? "OK" : "FAILED";
                    if (!deleteResponse.IsSuccessStatusCode)
                    {
                        string deleteBody = deleteResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        result["WebHook.REST.DeleteError"] = $"Subscription {subscriptionId} is still active on " +
                            $"list {listId}. StatusCode:{(int)deleteResponse.StatusCode}. " + TruncateForProbe(deleteBody);
                    }
                }
            }
            catch (Exception ex)
            {
                // The telemetry records the notification URL instead of a receiver URL, since that
                // is the address SharePoint had to reach.
                TelemetryLogger.TrackException(ex, SharePointErrorDiagnostics.Build(ex, new Dictionary<string, string>
                {
                    { "Step", "Probe list webhook subscription over REST" },
                    { "ListId", listId.ToString() },
                    { "NotificationUrl", notificationUrl }
                }));

                result["WebHook.REST.Add"] = "FAILED";
                result["WebHook.REST.Error"] = SharePointErrorDiagnostics.Flatten(ex);
            }
        }

        /// <summary>
        /// Acquires the form digest (always with Windows credentials) and, when asked to exercise the application identity, an app-only bearer token for the write itself.
        /// </summary>
        private static bool TryPrepareRestWrite(string siteUrl, bool useAppContext, string prefix, Dictionary<string, string> result, out string digest, out string bearerToken)
        {
            // Set to null first so every return path leaves the out value assigned.
            bearerToken = null;
            // The digest is always fetched with Windows credentials, even when the write itself
            // will carry a bearer token. The digest client is disposed before the write client is
            // created.
            using (var digestClient = new HttpClient(CreateWindowsCredentialHandler()))
            {
                // TryGetFormDigest also writes the unprefixed ProbeError key. When both REST
                // probes fail here, the second overwrites the first's detail.
                if (!TryGetFormDigest(digestClient, siteUrl, result, out digest))
                {
                    result[prefix + "Add"] = "FAILED";
                    result[prefix + "Error"] = "Could not fetch the form digest.";
                    return false;
                }
            }

            // With Windows credentials the digest is all the write needs, and bearerToken stays
            // null.
            if (!useAppContext)
            {
                return true;
            }

            bearerToken = GetAppOnlyBearerToken(siteUrl, result);
            if (string.IsNullOrEmpty(bearerToken))
            {
                result[prefix + "Add"] = "FAILED";
                result[prefix + "Error"] = "Could not obtain an app-only access token - see the S2S* fields.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// With an app-only bearer token the handler carries no Windows credentials, so only the bearer token identifies the caller.
        /// </summary>
        private static HttpClient CreateWriteClient(bool useAppContext, string bearerToken)
        {
            // The caller disposes the returned client; HttpClient built this way disposes its
            // handler too. The handler is chosen by identity: no default credentials for the
            // bearer token, otherwise the Windows handler.
            var handler = useAppContext
                ? new HttpClientHandler { UseDefaultCredentials = false }
                : CreateWindowsCredentialHandler();
            var httpClient = new HttpClient(handler);
            if (useAppContext)
            {
                // Reached only after TryPrepareRestWrite returned a non-empty token for the
                // application identity.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            }
            return httpClient;
        }

        /// <summary>
        /// Probe registration names always start with the same prefix and carry a unique GUID, so an operator can always find a probe event receiver that was left behind by an interrupted run.
        /// </summary>
        private static string NewProbeName()
        {
            // The "N" format gives 32 hex digits without hyphens. Each name is the fixed prefix, a
            // '#', then those digits.
            return "zenririxPermissionProbe#" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Gets an app-only bearer token for the application identity: minted directly with the certificate when possible, otherwise taken from the requests of a high-trust app-only context.
        /// </summary>
        private static string GetAppOnlyBearerToken(string siteUrl, Dictionary<string, string> result)
        {
            // Without the application identity configured there is nothing to sign with. The
            // returned null makes TryPrepareRestWrite report FAILED and point to the S2S* keys.
            if (!AppConfig.SharePointApp.IsConfigured)
            {
                result["S2SConfigError"] = "useAppContext=true needs the application identity. " + AppConfig.SharePointApp.ConfigurationWarning;
                return null;
            }

            string clientId = AppConfig.SharePointApp.ClientId;
            string certificateThumbprint = AppConfig.SharePointApp.CertificateThumbprint;
            string issuerId = AppConfig.SharePointApp.IssuerId;
            result["S2SClientId"] = clientId;

            // Created up front but used only by the fallback path below.
            var authManager = new OfficeDevPnP.Core.AuthenticationManager();
            // Spaces are removed so a thumbprint pasted with spaces still matches the exact store
            // lookup.
            string thumbprint = certificateThumbprint.Replace(" ", string.Empty).Trim();
            result["S2SCertificateSource"] = $"LocalMachine\\My store, thumbprint {thumbprint}";
            // The key diagnostics run before either token path, so their findings are in the
            // result whichever path is taken.
            AddKeyDiagnostics(thumbprint, result);

            // Without a certificate in the machine store, direct minting is skipped and the
            // fallback is tried.
            var certificateForMinting = FindCertificate(thumbprint);
            if (certificateForMinting != null)
            {
                try
                {
                    // A minted token is returned without being tested here; the REST write that
                    // uses it is the test. A null result, for example when no realm was found,
                    // falls through to the fallback like an exception does.
                    string minted = MintS2SAppOnlyToken(siteUrl, clientId, issuerId, certificateForMinting, result);
                    if (!string.IsNullOrEmpty(minted))
                    {
                        result["S2STokenSource"] = "minted directly with System.IdentityModel.Tokens.Jwt";
                        result["S2STokenCheck"] = "Token built without the legacy signing path. Whether SharePoint accepts it is decided by the write below.";
                        return minted;
                    }
                }
                catch (Exception ex)
                {
                    result["S2SMintError"] = SharePointErrorDiagnostics.Flatten(ex);
                }
            }

            result["S2STokenSource"] = "falling back to the library (direct minting unavailable)";
            // Fallback: the library builds a high-trust app-only context from the same client id,
            // certificate and issuer.
            ClientContext appContext = authManager.GetHighTrustCertificateAppOnlyAuthenticatedContext(
                siteUrl, clientId, System.Security.Cryptography.X509Certificates.StoreName.My,
                System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine, thumbprint, issuerId);

            string token = null;
            using (appContext)
            {
                // The context never exposes its token directly. This handler copies it from the
                // Authorization header of each outgoing request, and the last Bearer value seen
                // wins.
                appContext.ExecutingWebRequest += (sender, e) =>
                {
                    string authorization = e.WebRequestExecutor.WebRequest.Headers["Authorization"];
                    if (!string.IsNullOrEmpty(authorization) && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                    {
                        token = authorization.Substring("Bearer ".Length);
                    }
                };

                try
                {
                    // A real query is needed, because the token only exists once the context sends
                    // a request.
                    appContext.Load(appContext.Web, w => w.Title);
                    appContext.ExecuteQueryRetry();
                    result["S2STokenCheck"] = "The app-only context could read the web, so the token is valid.";
                }
                catch (Exception tokenCheckException)
                {
                    // The two messages tell apart "no token was attached" from "a token was
                    // attached but rejected". In both cases whatever token was captured is still
                    // returned.
                    result["S2STokenCheck"] = token == null
                        ? "No token could be minted: " + SharePointErrorDiagnostics.Flatten(tokenCheckException)
                        : "A token was minted but the app-only context could not read the web: " + SharePointErrorDiagnostics.Flatten(tokenCheckException);
                }
            }
            // Null when no request carried a Bearer header.
            return token;
        }

        /// <summary>
        /// Builds the S2S app-only token directly: issuer and name id are the application principal at the realm, the audience is SharePoint at the site host. The realm comes from "sharepointapp:Realm" when set, falling back to the value SharePoint reports for the site.
        /// </summary>
        private static string MintS2SAppOnlyToken(string siteUrl, string clientId, string issuerId, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, Dictionary<string, string> result)
        {
            // A malformed siteUrl throws here. The exception reaches the catch in
            // GetAppOnlyBearerToken and is recorded as S2SMintError.
            var siteUri = new Uri(siteUrl);

            // The configured realm takes precedence; the realm SharePoint reports is used only
            // when none is configured.
            string realm = AppConfig.SharePointApp.Realm;
            if (string.IsNullOrEmpty(realm))
            {
                realm = TokenHelper.GetRealmFromTargetUrl(siteUri);
            }
            if (string.IsNullOrEmpty(realm))
            {
                result["S2SMintError"] = "Could not determine the authentication realm. Set sharepointapp:Realm to the value Get-SPAuthenticationRealm reports.";
                return null;
            }

            result["S2SRealm"] = realm;

            // For a site at authority H and realm R, the audience is the principal id, "/", H,
            // "@", R. Authority keeps a non-default port, so the port becomes part of the
            // audience.
            string audience = SharePointPrincipalId + "/" + siteUri.Authority + "@" + realm;
            string issuer = issuerId + "@" + realm;
            string nameId = clientId + "@" + realm;

            result["S2SAudience"] = audience;
            result["S2SIssuer"] = issuer;
            result["S2SNameId"] = nameId;

            // Claim types are written exactly as given. The map is static, so clearing it affects
            // every JwtSecurityTokenHandler in the process, not just this one.
            System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler.DefaultOutboundClaimTypeMap.Clear();

            var credentials = new Microsoft.IdentityModel.Tokens.X509SigningCredentials(certificate, "RS256");
            var now = DateTime.UtcNow;
            // The header is built from the RS256 certificate credentials. The kid entry it takes
            // from them is removed, and the other entries are kept.
            var header = new System.IdentityModel.Tokens.Jwt.JwtHeader(credentials);
            header.Remove("kid");
            var claims = new[]
            {
                new System.Security.Claims.Claim("nameid", nameId)
            };
            // The only claim is nameid. The token is valid from now for twelve hours, with both
            // times in UTC.
            var payload = new System.IdentityModel.Tokens.Jwt.JwtPayload(issuer, audience, claims, now, now.AddHours(12));
            var handler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
            var token = new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(header, payload);
            string encodedToken = handler.WriteToken(token);
            // A compact JWT has three dot-separated parts. Only the header and payload are decoded
            // into the result, never the signature.
            string[] encodedParts = encodedToken.Split('.');
            if (encodedParts.Length == 3)
            {
                result["S2STokenHeader"] = DecodeJwtSegment(encodedParts[0]);
                result["S2STokenPayload"] = DecodeJwtSegment(encodedParts[1]);
            }
            return encodedToken;
        }

        /// <summary>
        /// Turns one base64url segment of a JWT into readable text, and never throws.
        /// </summary>
        private static string DecodeJwtSegment(string segment)
        {
            try
            {
                // Base64url is mapped back to base64 and padded to a multiple of four. For
                // example, a 10-character segment has remainder 2 and gets "==" to reach 12.
                // Remainder 1 is never valid: FromBase64String throws and the catch answers
                // "(could not decode)".
                string padded = segment.Replace('-', '+').Replace('_', '/');
                switch (padded.Length % 4)
                {
                    case 2: padded += "=="; break;
                    case 3: padded += "="; break;
                }
                return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(padded));
            }
            catch
            {
                return "(could not decode)";
            }
        }

        /// <summary>
        /// Returns the first certificate in LocalMachine\My with this thumbprint, or null when none
        /// matches.
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Certificate2 FindCertificate(string thumbprint)
        {
            var store = new System.Security.Cryptography.X509Certificates.X509Store(
                System.Security.Cryptography.X509Certificates.StoreName.My,
                System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
            store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
            try
            {
                // With validOnly false, expired or untrusted certificates still match, so validity
                // is left to SharePoint.
                var matches = store.Certificates.Find(
                    System.Security.Cryptography.X509Certificates.X509FindType.FindByThumbprint,
                    thumbprint, false);
                return matches.Count > 0 ? matches[0] : null;
            }
            finally
            {
                // The store is closed in finally, so it is released on both the found and
                // not-found paths.
                store.Close();
            }
        }

        /// <summary>
        /// Reports whether the certificate and its private key can be used for signing by the identity this process runs as.
        /// </summary>
        private static void AddKeyDiagnostics(string thumbprint, Dictionary<string, string> result)
        {
            // Every failure, including opening the store, is caught and written to S2SKeyCheck, so
            // these diagnostics never stop token acquisition.
            try
            {
                var store = new System.Security.Cryptography.X509Certificates.X509Store(
                    System.Security.Cryptography.X509Certificates.StoreName.My,
                    System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
                try
                {
                    var matches = store.Certificates.Find(
                        System.Security.Cryptography.X509Certificates.X509FindType.FindByThumbprint,
                        thumbprint, false);
                    // A missing certificate here matches the null FindCertificate gives, which
                    // sends GetAppOnlyBearerToken to the fallback.
                    if (matches.Count == 0)
                    {
                        result["S2SKeyCheck"] = "The certificate was NOT found in LocalMachine\\My from this process. Check the thumbprint, and that it is in the machine store rather than a user store.";
                        return;
                    }

                    var certificate = matches[0];
                    // Records HasPrivateKey under the key "S2NBmcGlpJlanqfjIjw" as written.
                    result["S2NBmcGlpJlanqfjIjw"] = certificate.HasPrivateKey.ToString();

                    System.Security.Cryptography.AsymmetricAlgorithm key;
                    try
                    {
                        // Reading PrivateKey opens the key container, so a process without rights
                        // to it fails here rather than later at signing.
                        key = certificate.PrivateKey;
                    }
                    catch (Exception ex)
                    {
                        result["S2SKeyCheck"] = "Reading the private key threw, which almost always means the identity this process runs as cannot read the key container: " + ex.Message;
                        return;
                    }

                    if (key == null)
                    {
                        result["S2SKeyCheck"] = "The private key is null from this process - the account it runs as most likely has no access to the key container.";
                        return;
                    }

                    result["S2SKeyType"] = key.GetType().Name;
                    // Only an RSACryptoServiceProvider exposes CspKeyContainerInfo. For any other
                    // key type the provider fields are left out.
                    var rsa = key as System.Security.Cryptography.RSACryptoServiceProvider;
                    if (rsa != null)
                    {
                        result["S2SKeyProvider"] = rsa.CspKeyContainerInfo.ProviderName;
                        result["S2SKeyProviderType"] = rsa.CspKeyContainerInfo.ProviderType.ToString();
                    }

                    try
                    {
                        // Creating an RSA-SHA256 signature formatter touches the private key the
                        // way signing does, so success here shows the key can sign in this
                        // process.
                        var formatter = new System.IdentityModel.Tokens.X509AsymmetricSecurityKey(certificate)
                            .GetSignatureFormatter("http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
                        result["S2SKeyCheck"] = "RSA-SHA256 formatter created in THIS process (" + formatter.GetType().Name +
                            "), so the key is usable by the service identity. If token minting still fails, the fault is in the token-signing library rather than in the certificate or its permissions.";
                    }
                    catch (Exception ex)
                    {
                        result["S2SKeyCheck"] = "RSA-SHA256 formatter FAILED in this process: " + ex.Message;
                    }
                }
                finally
                {
                    store.Close();
                }
            }
            catch (Exception ex)
            {
                result["S2SKeyCheck"] = "Key diagnostics threw: " + SharePointErrorDiagnostics.Flatten(ex);
            }
        }

        /// <summary>
        /// Acquires the form digest SharePoint requires for the REST writes from /_api/contextinfo. Both the verbose ("d.GetContextWebInformation.FormDigestValue") and the flat ("FormDigestValue") response shape are accepted, and the one found is reported.
        /// </summary>
        private static bool TryGetFormDigest(HttpClient httpClient, string siteUrl, Dictionary<string, string> result, out string digest)
        {
            // Null until a value is found, so every failure path leaves digest unset for the
            // caller.
            digest = null;

            // The digest comes from a POST to /_api/contextinfo with no body, sent with whatever
            // credentials the given client carries.
            var digestRequest = new HttpRequestMessage(HttpMethod.Post,
                siteUrl.TrimEnd('/') + "/_api/contextinfo");
            digestRequest.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json;odata=verbose"));

            // Transport exceptions are not caught here; they reach the calling probe's catch.
            var digestResponse = httpClient.SendAsync(digestRequest).GetAwaiter().GetResult();
            string digestBody = digestResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!digestResponse.IsSuccessStatusCode)
            {
                // Written to the unprefixed ProbeError key, which the caller backs with its own
                // prefixed Add and Error entries.
                result["ProbeError"] = "Could not fetch the form digest. StatusCode:" +
                    $"{(int)digestResponse.StatusCode}. Reason: {digestResponse.ReasonPhrase}. " +
                    "Body: " + TruncateForProbe(digestBody);
                return false;
            }

            // A success body that is not JSON throws here and is handled by the caller's catch.
            var digestJson = Newtonsoft.Json.Linq.JObject.Parse(digestBody);
            var digestToken =
                digestJson.SelectToken("d.GetContextWebInformation.FormDigestValue") ??
                digestJson["FormDigestValue"];
            // Reports "flat" whenever the verbose path is absent, including when neither shape
            // exists; the check below then reports the missing value.
            result["DigestResponseShape"] = digestJson.SelectToken("d.GetContextWebInformation.FormDigestValue") != null
                ? "verbose (d.GetContextWebInformation.FormDigestValue)"
                : "flat (FormDigestValue)";

            if (digestToken == null || string.IsNullOrEmpty(digestToken.ToString()))
            {
                result["ProbeError"] = "The contextinfo response carried no FormDigestValue in either shape. Body: " + TruncateForProbe(digestBody);
                return false;
            }

            digest = digestToken.ToString();
            return true;
        }

        /// <summary>
        /// Builds the handler that authenticates with Windows credentials. It is used for every
        /// digest fetch and for writes when the application identity is not requested.
        /// </summary>
        private static HttpClientHandler CreateWindowsCredentialHandler()
        {
            // PreAuthenticate lets later requests to the same URI send credentials without waiting
            // for another challenge.
            var handler = new HttpClientHandler { PreAuthenticate = true };
            // The same switch decides between the process's default credentials and the explicit
            // ones SP2019DeploymentContextProvider supplies.
            if (SP2019DeploymentContextProvider.UseDefaultCredentials)
            {
                handler.UseDefaultCredentials = true;
            }
            else
            {
                handler.UseDefaultCredentials = false;
                handler.Credentials = SP2019DeploymentContextProvider.GetSP2019Credentials();
            }

            return handler;
        }

        private static void AddResponseHeader(Dictionary<string, string> result, HttpResponseMessage response, string header, string key)
        {
            // TryGetValues because the header may be absent, and the lookup must not throw when it is missing.
            if (response.Headers.TryGetValues(header, out var values))
            {
                // A header that appears several times is joined into one value with ", ".
                result[key] = string.Join(", ", values);
            }
        }

        private static string TruncateForProbe(string value)
        {
            // Null or empty input is returned unchanged, so callers may pass a missing body.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Bodies longer than 2000 characters are cut to their first 2000. For example, a
            // 5000-character error page is reduced to its first 2000 characters, while a
            // 300-character body is kept whole.
            return value.Length <= 2000 ? value : value.Substring(0, 2000);
        }
    }
}
