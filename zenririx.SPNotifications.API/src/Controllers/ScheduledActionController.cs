/*
 * Provides the HTTP endpoints for scheduled actions: adding, saving, listing, reading, running,
 * reactivating, disabling and deleting them, paging and exporting their execution history, and
 * running one test action against a SharePoint list item. Each action endpoint opens its own
 * UnitOfWork, loads the stored entity, checks that its SolutionId matches the one the caller sent,
 * and then hands the work to a ScheduledActionsConfigurationManager. That manager is built with
 * the same unit of work and the inherited QueueManager. Failures are reported inside a
 * ServiceResponse returned with HTTP 200, except in the test-action endpoint, which answers
 * BadRequest. Time zone IDs go through TimeZoneProvider and are replaced by the resolved zone's ID
 * before saving or returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using zenririx.Common.ServiceData;
using zenririx.Common.ServiceData.BA.ScheduledActions;
using zenririx.Common.ServiceData.BA.TriggeringActions;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.Common.ServiceData.TriggeringActions.ScheduledActions;
using zenririx.PartnerPortal.Connectors.ConnectorData;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.CSOM.DataProviders;
using zenririx.SPNotifications.API.Configuration.TriggeringConfigurations;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Expressions.PlaceHolders;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.History;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.ActionsOutput;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Json;
using zenririx.SPApps.Common.ServerActions.Logger;
using zenririx.SPApps.Common.ServerActions.Models;
using zenririx.SPApps.Common.ServerActions.Variables;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using Microsoft.SharePoint.Client;

namespace zenririx.SPNotifications.API.Controllers
{
    [System.Web.Http.Cors.EnableCors(origins: "*", headers: "*", methods: "*")]
    public class ScheduledActionController: TriggeringActionController
    {
        /// <summary>
        /// Returns a new sender bound to a fixed queue name on every call; the name is the only
        /// value passed to it.
        /// </summary>
        protected override QueueMessageSender CreateQueueManager()
        {
            return new QueueMessageSender("skybowssscheduledactionsqueue");
        }

        /// <summary>
        /// Maps a SharePoint time zone name to a system zone and returns its ID, display name and
        /// offset as a string.
        /// </summary>
        [HttpGet]
        [Route("api/scheduled-action/timezone")]
        public IHttpActionResult GetTimeZone(string spTimeZoneName)
        {
            var timeZoneInfo = TimeZoneProvider.GetSystemTimeZone(spTimeZoneName);
            // The offset is taken at the current moment, so it reflects whatever daylight saving
            // rule is in effect now, and the int cast drops fractional minutes. For example, a
            // zone at UTC+5:30 yields "330".
            var dict = new Dictionary<string, string>
            {
                { "TimeZoneId" , timeZoneInfo.Id},
                { "TimeZoneName" , timeZoneInfo.DisplayName},
                { "TimeZoneOffset", $"{(int)timeZoneInfo.GetUtcOffset(DateTime.Now).TotalMinutes}"}
            };

            return Ok(dict);
        }

        #region Actions

        /// <summary>
        /// Any Id or dates sent by the client are overwritten: the action gets a fresh Guid, and
        /// both CreatedDate and ModifiedDate are stamped from DateTime.UtcNow.
        /// </summary>
        [HttpPost]
        [Route("api/scheduled-action/add")]
        public IHttpActionResult AddScheduledAction([FromBody] ScheduledActionDTO scheduledActionDTO)
        {
            scheduledActionDTO.Id = Guid.NewGuid();
            scheduledActionDTO.CreatedDate = DateTime.UtcNow;
            scheduledActionDTO.ModifiedDate = DateTime.UtcNow;
            // Writing back timeZone?.Id stores the provider's form of the ID, or null when the
            // lookup returns null.
            var timeZone = GetSystemTimeZoneById(scheduledActionDTO.TimeZoneId);

            // StartDateTime is always reset to midnight of the server's local date
            // (DateTime.Today), whatever the request held.
            scheduledActionDTO.StartDateTime = DateTime.Today;
            scheduledActionDTO.TimeZoneId = timeZone?.Id;

            // Validation and persistence happen in CreateScheduledAction, which returns the DTO as
            // modified here.
            return CreateScheduledAction(scheduledActionDTO);
        }

        /// <summary>
        /// Applies the same time zone and start-date normalization as AddScheduledAction but keeps
        /// the posted Id and CreatedDate. UpdateScheduledAction then checks that the action exists
        /// and belongs to the posted solution.
        /// </summary>
        [HttpPost]
        [Route("api/scheduled-action/save")]
        public IHttpActionResult SaveScheduledAction([FromBody] ScheduledActionDTO scheduledActionDTO)
        {
            scheduledActionDTO.ModifiedDate = DateTime.UtcNow;
            var timeZone = GetSystemTimeZoneById(scheduledActionDTO.TimeZoneId);

            scheduledActionDTO.StartDateTime = DateTime.Today;
            scheduledActionDTO.TimeZoneId = timeZone?.Id;
            return UpdateScheduledAction(scheduledActionDTO);
        }

        [HttpGet]
        [Route("api/scheduled-action/get")]
        public IHttpActionResult LoadScheduledActions(Guid solutionId, string webUrl, string listUrl = null)
        {
            var response = new ServiceResponse<List<ScheduledActionDTO>>();

            using (var unitOfWork = new UnitOfWork())
            {
                // An empty listUrl is treated the same as null, returning every action of the
                // solution on that web. Otherwise only actions for the given list are returned.
                var scheduledActions = string.IsNullOrEmpty(listUrl)
                    ? unitOfWork.ScheduledActionsRepository.GetBySolutionIdAndWebUrl(solutionId, webUrl)
                    : unitOfWork.ScheduledActionsRepository.GetBySolutionIdAndListUrl(solutionId, webUrl, listUrl);

                // Actions are returned oldest first. ToList forces each model to be built now,
                // while the unit of work is still open, instead of lazily after the using block
                // disposes it.
                response.Result = scheduledActions
                    .OrderBy(s => s.CreatedDate)
                    .Select(sa =>
                    {
                        return new ScheduledActionsConfigurationManager(sa, unitOfWork, QueueManager)
                            .GetModel();
                    })
                    .ToList();

                // Each distinct TimeZoneId is resolved only once per request, and a null lookup
                // result is cached too. For example, ten actions sharing one zone cause a single
                // provider call.
                var timeZonesDictionary = new Dictionary<string, TimeZoneInfo>();

                for (var i = 0; i < response.Result.Count; i++)
                {
                    var model = response.Result[i];
                    if (!string.IsNullOrEmpty(model.TimeZoneId))
                    {
                        TimeZoneInfo timeZoneInfo = null;
                        if (!timeZonesDictionary.TryGetValue(model.TimeZoneId, out timeZoneInfo))
                        {
                            timeZoneInfo = GetSystemTimeZoneById(model.TimeZoneId);
                            timeZonesDictionary[model.TimeZoneId] = timeZoneInfo;
                        }

                        // A model whose zone cannot be resolved keeps its stored TimeZoneId and
                        // gets no name or offset.
                        if (timeZoneInfo != null)
                        {
                            model.TimeZoneId = timeZoneInfo.Id;
                            model.TimeZoneName = timeZoneInfo.DisplayName;
                            model.TimeZoneOffset = (int)timeZoneInfo.GetUtcOffset(DateTime.Now).TotalMinutes;
                        }
                    }
                }

                return Ok(response);
            }
        }

        /// <summary>
        /// Returns one action when it exists and both its solution ID and its web URL (compared
        /// case-insensitively) match. A missing action and a mismatch produce different error
        /// messages, both inside an HTTP 200 response.
        /// </summary>
        [HttpGet]
        [Route("api/scheduled-action/get/{actionId}")]
        public IHttpActionResult GetScheduledAction(Guid actionId, Guid solutionId, string webUrl)
        {
            var response = new ServiceResponse<ScheduledActionDTO>();

            using (var unitOfWork = new UnitOfWork())
            {
                var scheduledAction = unitOfWork.ScheduledActionsRepository.GetById(actionId);
                if(scheduledAction == null)
                {
                    response.Error = new ServiceError { ErrorMessage = "Scheduled action does not exist." };
                } 
                // Do not allow get actions that are not from requested solution. This is done to verify that request is from authorized user
                else if(scheduledAction.SolutionId != solutionId || !string.Equals(webUrl, scheduledAction.WebUrl, StringComparison.OrdinalIgnoreCase))
                {
                    response.Error = new ServiceError { ErrorMessage = "Solution on the site does not contain this scheduled action." };
                }
                else
                {
                response.Result = new ScheduledActionsConfigurationManager(scheduledAction, unitOfWork, QueueManager)
                    .GetModel();
                }
                return Ok(response);
            }
        }

        /// <summary>
        /// Loads an action by ID and returns its model, with no solution or web comparison.
        /// </summary>
        public IHttpActionResult GetScheduledActions(Guid actionId)
        {
            var response = new ServiceResponse<ScheduledActionDTO>();

            using (var unitOfWork = new UnitOfWork())
            {
                var scheduledAction = unitOfWork.ScheduledActionsRepository.GetById(actionId);
                
                response.Result = new ScheduledActionsConfigurationManager(scheduledAction, unitOfWork, QueueManager)
                    .GetModel();

                return Ok(response);
            }
        }

        /// <summary>
        /// Validates the posted fields, confirms the stored action exists under the posted
        /// solution, refuses to start one that is already running, and otherwise runs it and
        /// returns its Id. Only Id and SolutionId from the posted DTO affect which action runs,
        /// because the manager is built from the ID alone.
        /// </summary>
        [HttpPost]
        [Route("api/scheduled-action/run")]
        public IHttpActionResult RunScheduledAction([FromBody] ScheduledActionDTO scheduledActionDTO)
        {
            var response = new ServiceResponse<Guid>();

            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    // Validation runs before any lookup, so a DTO with an empty Title is rejected
                    // even when the ID is unknown.
                    var isValid = ValidateScheduledAction(scheduledActionDTO, out var error);
                    if (isValid)
                    {
                        var configurationManager =
                            new ScheduledActionsConfigurationManager(scheduledActionDTO.Id, unitOfWork, QueueManager);
                        var scheduledAction = unitOfWork.ScheduledActionsRepository.GetById(scheduledActionDTO.Id);
                        if (scheduledAction == null || scheduledAction.SolutionId != scheduledActionDTO.SolutionId)
                        {
                            response.Error = new ServiceError { ErrorMessage = "Cannot find the scheduled action." };
                        }
                        else if (configurationManager.ActionIsRunning())
                        {
                            response.Error = new ServiceError {ErrorMessage = "Action is already running"};
                        }
                        else
                        {
                            configurationManager.Run();
                            response.Result = scheduledActionDTO.Id;
                        }
                    }
                    else
                    {
                        response.Error = new ServiceError { ErrorMessage = error };
                    }
                }
                catch (Exception e)
                {
                    // Every exception becomes this fixed message, so no exception details reach
                    // the caller.
                    response.Error = new ServiceError { ErrorMessage = "Error during RunScheduledAction." };
                }
            }

            return Ok(response);
        }

        /// <summary>
        /// Unlike the other endpoints, this one checks ownership on the model produced by the
        /// configuration manager. A mismatch is thrown and caught below, so the caller sees the
        /// same generic error, with Result false, as for any other failure.
        /// </summary>
        [HttpPost]
        [Route("api/scheduled-action/reactivate")]
        public IHttpActionResult ReactivateScheduledAction([FromBody] ScheduledActionReferenceDTO model)
        {
            var response = new ServiceResponse<bool>();

            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    var configurationManager =
                        new ScheduledActionsConfigurationManager(model.Id, unitOfWork, QueueManager);

                    var scheduledAction = configurationManager.GetModel();
                    if (scheduledAction == null || scheduledAction.SolutionId != model.SolutionId)
                    {
                        throw new Exception("Wrong request");
                    }
                    else
                    {
                        configurationManager.Reactivate();
                        response.Result = true;
                    }
                }
                catch (Exception e)
                {
                    response.Error = new ServiceError { ErrorMessage = "Error during ReactivateScheduledAction." };
                    response.Result = false;
                }
            }

            return Ok(response);
        }

        /// <summary>
        /// Validates the DTO and stores it through a manager created from the new Id. The response
        /// echoes the DTO as received, including the values assigned in AddScheduledAction, rather
        /// than reading it back from storage.
        /// </summary>
        public IHttpActionResult CreateScheduledAction([FromBody] ScheduledActionDTO scheduledActionDTO)
        {
            var response = new ServiceResponse<ScheduledActionDTO>();

            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    var isValid = ValidateScheduledAction(scheduledActionDTO, out var error);

                    if (isValid)
                    {
                        var configurationManager =
                            new ScheduledActionsConfigurationManager(scheduledActionDTO.Id, unitOfWork, QueueManager);
                        configurationManager.Create(scheduledActionDTO);
                        response.Result = scheduledActionDTO;
                    }
                    else
                    {
                        response.Error = new ServiceError { ErrorMessage = error };
                    }
                }
                catch( Exception e)
                {
                    response.Error = new ServiceError { ErrorMessage = "Error during CreateScheduledAction." };
                }
            }

            return Ok(response);
        }

        /// <summary>
        /// Checks run in a fixed order: existence and solution ownership first, then field
        /// validation, then the update. The early return inside the using block still disposes the
        /// unit of work.
        /// </summary>
        public IHttpActionResult UpdateScheduledAction([FromBody] ScheduledActionDTO scheduledActionDTO)
        {
            var response = new ServiceResponse<ScheduledActionDTO>();

            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    var scheduledAction = unitOfWork.ScheduledActionsRepository.GetByID(scheduledActionDTO.Id);
                    if (scheduledAction == null || scheduledAction.SolutionId != scheduledActionDTO.SolutionId)
                    {
                        response.Error = new ServiceError { ErrorMessage = "Scheduled Action does not exist." };
                        return Ok(response);
                    }

                    var isValid = ValidateScheduledAction(scheduledActionDTO, out var error);

                    if (isValid)
                    {
                        var configurationManager =
                            new ScheduledActionsConfigurationManager(scheduledAction, unitOfWork, QueueManager);
                        configurationManager.Update(scheduledActionDTO);
                        // The response is rebuilt from the manager after Update, so it shows the
                        // stored state rather than the posted DTO.
                        response.Result = configurationManager.GetModel();
                    }
                    else
                    {
                        response.Error = new ServiceError { ErrorMessage = error };
                    }
                }
                catch(Exception e)
                {
                    response.Error = new ServiceError { ErrorMessage = "Error during UpdateScheduledAction." };
                }
            }

            return Ok(response);
        }

        /// <summary>
        /// Gives different messages for a missing action and for one that belongs to another
        /// solution. Otherwise it passes DeleteMethodType.InTimerJob to the manager and reports
        /// true.
        /// </summary>
        [HttpPost]
        [Route("api/scheduled-action/delete")]
        public IHttpActionResult DeleteScheduledAction([FromBody] ScheduledActionReferenceDTO model)
        {
            var response = new ServiceResponse<bool>();

            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    var scheduledAction = unitOfWork.ScheduledActionsRepository.GetByID(model.Id);
                    if (scheduledAction == null)
                    {
                        response.Error = new ServiceError { ErrorMessage = "Scheduled action does not exist." };
                    }
                    else if(scheduledAction.SolutionId != model.SolutionId)
                    {
                        response.Error = new ServiceError { ErrorMessage = "Cannot find the scheduled action." };
                    }
                    else
                    {
                        var configurationManager =
                            new ScheduledActionsConfigurationManager(scheduledAction, unitOfWork, QueueManager);
                        configurationManager.Delete(DeleteMethodType.InTimerJob);
                        response.Result = true;
                    }
                }
                catch(Exception e)
                {
                    response.Error = new ServiceError { ErrorMessage = "Error during DeleteScheduledAction." };
                }
            }

            return Ok(response);
        }

        #endregion

        #region History
        /// <summary>
        /// Counts distinct attempt numbers, not log rows. For example, rows for attempts 1, 1 and 2
        /// give 2, which matches the attempt-based paging in GetHistoryInternal.
        /// </summary>
        [HttpGet]
        [Route("api/scheduled-action/history/{id}/count")]
        public IHttpActionResult GetHistoryLogsCount(Guid id)
        {
            var response = new ServiceResponse<int>();
            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    response.Result = unitOfWork.SAHistoryLogsRepository.GetByScheduledActionId(id)
                        .Select(h => h.AttemptNumber)
                        .Distinct()
                        .Count();
                }
                catch (Exception e)
                {
                    response.Error = new ServiceError { ErrorMessage = "Error during retrieve h istory logs count." };
                }
            }

            return Ok(response);
        }

        /// <summary>
        /// index is the number of newest attempts to skip, not a page number, and perPage defaults
        /// to 10.
        /// </summary>
        [HttpGet]
        [Route("api/scheduled-action/history/{id}")]
        public IHttpActionResult LoadHistory(Guid id, int index, int perPage = 10)
        {
            var response = new ServiceResponse<List<ScheduledActionHistoryModel>>();

            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    response.Result = GetHistoryInternal(unitOfWork, id, index, perPage);
                }
                catch (Exception e)
                {
                    response.Error = new ServiceError { ErrorMessage = "Error during loading history." };
                }
            }

            return Ok(response);
    }

        /// <summary>
        /// Builds a plain-text download of the newest attempts, up to the count from
        /// GetExportHistoryExecutions, with manually triggered runs marked in their message. There
        /// is no try/catch, so failures surface through the framework's error handling rather than
        /// a ServiceResponse.
        /// </summary>
        [HttpGet]
        [Route("api/scheduled-action/export/history/{id}")]
        public HttpResponseMessage ExportHistory (Guid id)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var historyLogsCount = GetExportHistoryExecutions();
                var fileName = HistoryLogs.HistoryLogsFileWriter.GetExportHistoryFileName(unitOfWork.ScheduledActionsRepository.GetById(id));
                var getHistory = GetHistoryInternal(unitOfWork, id, 0, historyLogsCount);
                using (var ms = new System.IO.MemoryStream())
                {
                    // The writer is disposed before ms.ToArray so its buffered text is flushed.
                    // MemoryStream.ToArray still works after the writer closes the stream. With
                    // Encoding.UTF8 the output starts with a byte order mark.
                    using (var writer = new System.IO.StreamWriter(ms, Encoding.UTF8))
                    {
                        foreach (var history in getHistory)
                        {
                            if (history.IsForced)
                            {
                                history.Message += " - manually scheduled";
                            }
                            HistoryLogs.HistoryLogsFileWriter.WriteHistoryLog(writer, history);
                        }
                    }

                    var result = new HttpResponseMessage(System.Net.HttpStatusCode.OK) { Content = new System.Net.Http.ByteArrayContent(ms.ToArray()) };
                    result.Content.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
                    // A null file name is replaced by an empty string before the header is built.
                    result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = fileName ?? "" };

                    return result;
                }
            }
        }
        #endregion

        #region Disable Scheduled Action
        /// <summary>
        /// Same existence and ownership checks as delete, then passes false to Disable on the
        /// manager.
        /// </summary>
        [HttpPost]
        [Route("api/scheduled-action/disable")]
        public IHttpActionResult DisableScheduledAction([FromBody] ScheduledActionReferenceDTO model)
        {
            var response = new ServiceResponse<bool>();

            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    var scheduledAction = unitOfWork.ScheduledActionsRepository.GetById(model.Id);
                    if (scheduledAction == null)
                    {
                        response.Error = new ServiceError { ErrorMessage = "Scheduled action does not exist." };
                    }
                    else if (scheduledAction.SolutionId != model.SolutionId)
                    {
                        response.Error = new ServiceError { ErrorMessage = "Cannot find the scheduled action." };
                    }
                    else
                    {
                        var configurationManager =
                            new ScheduledActionsConfigurationManager(scheduledAction, unitOfWork, QueueManager);
                       
                        configurationManager.Disable(false);

                        response.Result = true;
                    }
                }
                catch (Exception e)
                {
                    response.Error = new ServiceError { ErrorMessage = "Error during DisableScheduledAction." };
                }
            }

            return Ok(response);
        }
        #endregion
        #region Utils
        /// <summary>
        /// Checks run in a fixed order and only the first failure is reported. For example, an
        /// empty Title together with a missing CronExpression yields only the Title message.
        /// </summary>
        private bool ValidateScheduledAction(ScheduledActionDTO scheduledActionModel, out string error)
        {
            bool isValid = false;
            error = string.Empty;

            // Title must be 1 to 150 characters, Description is optional up to 256, and
            // TargetListUrl and CronExpression must be non-empty. The cron text is not parsed
            // here, and error stays empty when everything passes.
            if (string.IsNullOrEmpty(scheduledActionModel.Title))
            {
                error = "Title field is required.";
            }
            else if(scheduledActionModel.Title.Length > 150)
            {
                error = "Title max length is 150 symbols.";
            }
            else if (!string.IsNullOrEmpty(scheduledActionModel.Description) && scheduledActionModel.Description.Length > 256)
            {
                error = "Description max length is 256 symbols.";
            }
            else if(string.IsNullOrEmpty(scheduledActionModel.TargetListUrl))
            {
                error = "TargetListUrl field is required.";
            }
            else if (string.IsNullOrEmpty(scheduledActionModel.CronExpression))
            {
                error = "CronExpression field is required.";
            }
            else
            {
                isValid = true;
            }

            return isValid;
        }

        /// <summary>
        /// Selects a window of attempt numbers, counted back from the last attempt, and turns every
        /// log row in that window into a history model, newest attempt first. A page can hold more
        /// rows than perPage when one attempt has several rows.
        /// </summary>
        public List<ScheduledActionHistoryModel> GetHistoryInternal(UnitOfWork unitOfWork, Guid id, int index, int perPage)
        {
            var result = new List<ScheduledActionHistoryModel>();

            var scheduledAction = unitOfWork.ScheduledActionsRepository.GetById(id);

            var lastAttempNumber = unitOfWork.SAHistoryLogsRepository.GetLastAttemptNumber(id);
            // The upper bound is exclusive and the lower bound inclusive. With last attempt 25 and
            // perPage 10, index 0 gives to = 26 and from = 16, so attempts 16 to 25. Index 10
            // gives attempts 6 to 15.
            var toAttemptNumber = lastAttempNumber + 1 - index;
            var fromAttemptNumber = toAttemptNumber - perPage;

            var history = unitOfWork.SAHistoryLogsRepository.GetByScheduledActionId(id)
                .Where(h => h.AttemptNumber >= fromAttemptNumber && h.AttemptNumber < toAttemptNumber)
                .OrderByDescending(h => h.AttemptNumber)
                .ToList();

            bool isFirst = true;
            foreach (var historyData in history)
            {
                var model = new ScheduledActionHistoryModel()
                {
                    IsForced = historyData.TriggeredManually,
                    HistoryType = TriggeringActionHistoryType.ScheduledAction                    
                };
                // The last argument is true only for the first row when index is 0, which is the
                // newest row overall. The action's stored TimeZoneId is passed along with each
                // row.
                PopulateBaseHistoryLog(model, historyData, scheduledAction.TimeZoneId, index == 0 && isFirst);
                result.Add(model);
                isFirst = false;
            }
            return result;
    }
        #endregion
        #region Test Action
        /// <summary>
        /// Runs one deserialized action against a real list item in test mode and returns its
        /// output. History goes to a DummyLogger, and only the two append action types are
        /// accepted; any other type gets BadRequest.
        /// </summary>
        [HttpPost]
        [Route("api/actions/runtestaction")]
        public async Task<IHttpActionResult> RunTestAction([FromBody] TestActionRequest request)
        {
            try
            {
                // The same client context serves as both ClientContext and AppPrincialContext.
                // SolutionId is Guid.Empty because no stored solution is involved.
                var clientContext = ClientContextProvider.CreateContextProvider(request.TenantId, request.WebUrl)
                    .GetContext();
                var executionContext = new ExecutionContext
                {
                    TenantId = request.TenantId,
                    ClientContext = clientContext,
                    AppPrincialContext = clientContext,
                    WebUrl = clientContext.Url,
                    SolutionId = Guid.Empty,
                    ExternalDataProvider = new SPNotifications.Common.Providers.ActionExecutionExternalDataProvider()
                };

                var workList = clientContext.Web.Lists.GetById(request.ListId);
                var item = workList.GetItemById(request.ListItemId);
                var fields = workList.Fields;
                
                // The item and the field collection are loaded in one round trip; the fields must
                // be loaded before the ToList and ToDictionary calls below enumerate them.
                clientContext.Load(item);
                clientContext.Load(fields);
                clientContext.ExecuteQueryRetry();

                new FieldsManager().PrepareFields(fields.ToList());
                
                // Placeholders are keyed by field InternalName. ToDictionary throws on a duplicate
                // key, and the general catch below turns that into BadRequest.
                var placeHoldersProvider =
                    new NotificationsPlaceHoldersContextsProvider(
                        new FieldsPlaceHoldersFactory(fields.ToDictionary(f => f.InternalName,
                            f => FieldsInfoProvider.CreateFromSPField(f))), ExpressionAcceleratorType.ActionConditions);
                var evaluatePlaceholderModel = new EvaluatePlaceholderModel
                {
                    Item = item,
                    ListId = request.ListId,
                    Fields = fields.ToList(),
                    TenantId = request.TenantId,
                    WebUrl = executionContext.WebUrl,
                    SolutionId = executionContext.SolutionId,
                    PlaceHoldersProvider = placeHoldersProvider,
                    ColumnDataRetriversProvider = new ColumnDataRetriversProvider(),
                    FieldValuesProvider = new ListItemValuesProvider(item)
                };

                var expressionsData = new ExpressionsData()
                {
                    PlaceHoldersProvider = evaluatePlaceholderModel.PlaceHoldersProvider,
                    Expressions = new List<string>()
                };

                // Fresh variable and output stores keep this run apart from any other, and
                // TestExecution marks it as a test.
                var contextData = new ActionsExecutionContextData()
                {
                    Variables = new VariableStorage(),
                    ActionsOutput = new ActionsOutputStorage(),
                    TestExecution = true
                };
                var expressionValuesManager = new SPApps.Common.ServerActions.Managers.ActionsDataExpressionValuesManager(expressionsData, evaluatePlaceholderModel, contextData);
                // Data source values are built before the runner factory is created, because the
                // factory receives this manager.
                await expressionValuesManager.BuildDataSourceValuesForListItemAsync(clientContext);

                // ListItemVersionHandler and ConnectorDataProvider are passed as null for this
                // run.
                var executeDataManager = new ActionsRunItemFactory(new ExecuteActionsRunnerData
                {
                    ExecutionContext = executionContext,
                    HistoryLogger = new DummyLogger(),
                    ListItemVersionHandler = null,
                    EvaluatePlaceholderModel = evaluatePlaceholderModel,
                    ExpressionsValuesManager = expressionValuesManager,
                    ContextData = contextData,
                    ConnectorDataProvider = null
                });

                var currentAction = ActionSerializer.Deserialize(request.ActionData);
                var type = currentAction.GetActionType();
                // Both supported cases share one block: get an executor, run it, and return the
                // output stored under the action's InternalName.
                switch (type)
                {
                    case SPApps.Common.ServerActions.ActionTypes.AppendToChoiceFieldAction:
                    case SPApps.Common.ServerActions.ActionTypes.AppendToMultilineFieldAction:
                    {
                        var actionExecutor = executeDataManager.GetItemExecutor(currentAction);
                        await actionExecutor.RunAsync();
                        var actionOutputValue = actionExecutor.GetOutput(currentAction.InternalName);
                        return Ok(actionOutputValue);
                    }
                }
                
                return BadRequest("Wrong action type.");
            }
            catch (ArgumentNullException nullEx)
            {
                // This handler comes before the general one because C# requires the more specific
                // exception type to be caught first. It records the exception without extra
                // properties.
                TelemetryLogger.TrackException(nullEx, new TelemetryInfo() { });

                return BadRequest("Cannot execute - Argument can't be null");
            }
            catch (Exception e)
            {
                // Records the request's action data, list, item, web and tenant with the exception
                // for telemetry.
                var info = new TelemetryInfo()
                {
                    Properties =
                        {
                            ["Action"] = request.ActionData.ToString(),
                            ["ListId"] = request.ListId.ToString(),
                            ["ListItemId"] = request.ListItemId.ToString(),
                            ["WebUrl"] = request.WebUrl,
                            ["TenantId"] = request.TenantId.ToString()
                        }
                };
                TelemetryLogger.TrackException(e, info);
                // The exception message is appended to the text returned to the caller.
                return BadRequest("Error occurred while executing action. " + e.Message);
            }
        }
        #endregion
        #region Time Handling
        /// <summary>
        /// Every zone lookup in this controller by ID goes through this wrapper.
        /// </summary>
        private TimeZoneInfo GetSystemTimeZoneById(string timeZoneId)
        {
            return TimeZoneProvider.FindSystemTimeZoneById(timeZoneId);
        }

        /// <summary>
        /// With a null zone the input is returned unchanged.
        /// </summary>
        private DateTime ConvertSPDateTimeToUTC(DateTime dateTime, TimeZoneInfo timeZone)
        {
            if (timeZone == null)
            {
                return dateTime;
            }

            // Resetting Kind to Unspecified makes ConvertTimeToUtc read the ticks as wall-clock
            // time in the given zone, because a Local or Utc kind that does not match the zone
            // makes it throw. For example, 09:00 in a UTC+2 zone becomes 07:00 UTC.
            return TimeZoneInfo.ConvertTimeToUtc(new DateTime(dateTime.Ticks, DateTimeKind.Unspecified), timeZone);
        }

        #endregion
    }
}
