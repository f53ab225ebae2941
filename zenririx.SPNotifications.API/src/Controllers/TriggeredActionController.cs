/*
 * Exposes HTTP endpoints for triggered actions: listing, creating, checking for loops, updating,
 * deleting, disabling and reactivating them; reading and exporting their execution history; paging
 * and deleting their user errors; and issuing HTTP trigger reference ids and API keys. Each action
 * opens its own UnitOfWork in a using block and disposes it before returning. Inside it, the
 * action works through repositories or through a TriggeredActionsConfigurationManager built from
 * the entity or its id, the unit of work and the inherited QueueManager. Most actions catch every
 * exception and still answer 200 OK with a ServiceResponse whose Error holds a fixed message;
 * GetTriggeredActions and ExportHistory have no catch. Ownership is checked by comparing the
 * stored SolutionId with the one in the request. History is paged by attempt number, counting back
 * from the latest attempt.
 */
using zenririx.Common.ServiceData;
using zenririx.Common.ServiceData.BA;
using zenririx.Common.ServiceData.BA.TriggeredActions;
using zenririx.Common.ServiceData.BA.TriggeringActions;
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.Common.ServiceData.TriggeringActions;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.SPApps.Common.ServerAPI.HttpTrigger;
using zenririx.SPApps.Common.ServerUtilities.Cryptography;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.ServerUtilities.Utilities;
using zenririx.SPNotifications.API.Configuration.TriggeringConfigurations;
using zenririx.SPNotifications.API.HistoryLogs;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.DataJson;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using System.IO;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using System.Web.Http.Cors;

namespace zenririx.SPNotifications.API.Controllers
{
    /// <summary>
    /// Browser requests from any origin, with any header and any HTTP method, are allowed for every
    /// action of this controller.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    // API endpoints for configured Triggered Actions
    public class TriggeredActionController : TriggeringActionController
    {
        public TriggeredActionController()
        {

        }

        /// <summary>
        /// Returns a new QueueMessageSender on each call; the actions below hand the inherited
        /// QueueManager to every configuration manager they build.
        /// </summary>
        protected override QueueMessageSender CreateQueueManager()
        {
            return new QueueMessageSender();
        }

        /// <summary>
        /// An empty or missing listUrl selects every triggered action of the solution under webUrl;
        /// otherwise the query is narrowed to that list.
        /// </summary>
        [HttpGet]
        [Route("api/triggered-action/get")]
        public IHttpActionResult GetTriggeredActions(Guid solutionId, string webUrl, string listUrl = null)
        {
            var result = new ServiceResponse<List<TriggeredActionDTO>>();

            using (var unitOfWork = new UnitOfWork())
            {
                var triggeredActions = string.IsNullOrEmpty(listUrl)
                    ? unitOfWork.TriggeredActionsRepository.GetBySolutionIdAndWebUrl(solutionId, webUrl)
                    : unitOfWork.TriggeredActionsRepository.GetBySolutionIdAndListUrl(solutionId, webUrl, listUrl);

                // Sorts by CreatedDate ascending before mapping, so the oldest comes first. Each
                // entity gets its own manager that shares this unit of work, and ToList forces
                // every GetModel call to run before the unit of work is disposed.
                result.Result = triggeredActions.OrderBy(s => s.CreatedDate).Select(ta =>
                {
                    var baManager = new TriggeredActionsConfigurationManager(ta, unitOfWork, QueueManager);
                    return baManager.GetModel();
                }).ToList();

                return Ok(result);
            }
        }

        /// <summary>
        /// Reactivation only happens after the loaded model's SolutionId matches the request's,
        /// which stops a caller of one solution from touching another's action.
        /// </summary>
        [HttpPost]
        [Route("api/triggered-action/reactivate")]
        public IHttpActionResult ReactivateTriggeredAction([FromBody] TriggeredActionReferenceDTO model)
        {
            var result = new ServiceResponse<bool>();
            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    var triggeredAction = new TriggeredActionsConfigurationManager(model.Id, unitOfWork, QueueManager);
                    var triggeredActionModel = triggeredAction.GetModel();

                    // A missing action and a solution mismatch both throw here, so the catch below
                    // answers them with the same generic message as any other failure, and Result
                    // is false.
                    if (triggeredActionModel == null || triggeredActionModel.SolutionId != model.SolutionId)
                    {
                        throw new Exception("Wrong request");
                    }

                    triggeredAction.Reactivate();

                    result.Result = true;
                }
                catch (Exception)
                {
                    result.Error = new ServiceError { ErrorMessage = "Error during ReactivateTriggeredAction." };
                    result.Result = false;
                }
            }
            return Ok(result);
        }

        /// <summary>
        /// Stamps both timestamps with the current UTC time before creating, so any dates sent in
        /// the body are ignored.
        /// </summary>
        [HttpPost]
        [Route("api/triggered-action/add")]
        public IHttpActionResult AddTriggeredAction([FromBody] TriggeredActionDTO triggeredActionDTO)
        {
            triggeredActionDTO.CreatedDate = DateTime.UtcNow;
            triggeredActionDTO.ModifiedDate = DateTime.UtcNow;
            return CreateTriggeredAction(triggeredActionDTO);
        }

        /// <summary>
        /// Result is the DTO that was passed to Create, not a model reloaded from storage; on a
        /// validation failure Result stays null and Error holds the validation message.
        /// </summary>
        public IHttpActionResult CreateTriggeredAction([FromBody] TriggeredActionDTO triggeredActionDTO)
        {
            var result = new ServiceResponse<TriggeredActionDTO>();

            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    string error;
                    if (ValidateTriggeredAction(triggeredActionDTO, out error))
                    {
                        var baManager = new TriggeredActionsConfigurationManager(triggeredActionDTO.Id, unitOfWork, QueueManager);
                        baManager.Create(triggeredActionDTO);
                        result.Result = triggeredActionDTO;
                    }
                    else
                    {
                        result.Error = new ServiceError { ErrorMessage = error };
                    }
                }
                catch (Exception)
                {
                    result.Error = new ServiceError { ErrorMessage = "Error during CreateTriggeredAction." };
                }
            }

            return Ok(result);
        }

        /// <summary>
        /// Runs the same field validation as create and update before asking the manager for a loop
        /// check, so an incomplete definition gets a validation message instead of a check result.
        /// </summary>
        [HttpPost]
        [Route("api/triggered-action/verifyloops")]
        public IHttpActionResult VerifyLoopsForTriggeredAction([FromBody] TriggeredActionDTO triggeredActionDTO)
        {
            var result = new ServiceResponse<LoopVerificationModel>();
            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    string error;
                    if (ValidateTriggeredAction(triggeredActionDTO, out error))
                    {
                        var baManager = new TriggeredActionsConfigurationManager(triggeredActionDTO.Id, unitOfWork, QueueManager);
                        var item = baManager.VerifyLoopsForTriggeringActions(triggeredActionDTO);
                        result.Result = item;
                    }
                    else
                    {
                        result.Error = new ServiceError { ErrorMessage = error };
                    }
                }
                catch (Exception ex)
                {
                    // The failure goes to telemetry with the action's id, web URL and target list,
                    // so it can be traced; the caller only gets the generic message.
                    var telemetryInfo = new TelemetryInfo
                    {
                        Properties = new Dictionary<string, string>
                            {
                                { "Message", "Failed to verify loops for triggered action" },
                                { "TriggeredActionId", triggeredActionDTO.Id.ToString() },
                                { "WebUrl", triggeredActionDTO.WebUrl },
                                { "TargetListId", triggeredActionDTO.TargetListId.ToString() },
                                { "TargetListUrl", triggeredActionDTO.TargetListUrl },
                            }
                    };
                    TelemetryLogger.TrackException(ex, telemetryInfo);

                    result.Error = new ServiceError { ErrorMessage = "Error during VerifyLoopsForTriggeredAction." };
                }
            }

            return Ok(result);
        }

        /// <summary>
        /// Only ModifiedDate is stamped here; CreatedDate is taken from the request body as it is.
        /// </summary>
        [HttpPost]
        [Route("api/triggered-action/save")]
        public IHttpActionResult SaveTriggeredAction([FromBody] TriggeredActionDTO triggeredActionDTO)
        {
            triggeredActionDTO.ModifiedDate = DateTime.UtcNow;
            return UpdateTriggeredAction(triggeredActionDTO);
        }

        /// <summary>
        /// Checks run in a fixed order: first existence, then solution ownership, then field
        /// validation. Each failure gives its own message, and the stored action is changed only
        /// when all three pass.
        /// </summary>
        public IHttpActionResult UpdateTriggeredAction([FromBody] TriggeredActionDTO triggeredActionDTO)
        {
            var result = new ServiceResponse<TriggeredActionDTO>();

            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    string error;
                    var triggeredAction = unitOfWork.TriggeredActionsRepository.GetByID(triggeredActionDTO.Id);
                    if (triggeredAction == null)
                    {
                        result.Error = new ServiceError { ErrorMessage = "Triggered Action does not exist." };
                    }
                    else if (triggeredAction.SolutionId != triggeredActionDTO.SolutionId)
                    {
                        result.Error = new ServiceError { ErrorMessage = "Cannot find the triggered action." };
                    }
                    else if (ValidateTriggeredAction(triggeredActionDTO, out error))
                    {
                        var baManager = new TriggeredActionsConfigurationManager(triggeredActionDTO.Id, unitOfWork, QueueManager);
                        baManager.Update(triggeredActionDTO);
                        // Returns the model read back through the manager after the update, rather
                        // than echoing the request.
                        result.Result = baManager.GetModel();
                    }
                    else
                    {
                        result.Error = new ServiceError { ErrorMessage = error };
                    }
                }
                catch (Exception)
                {
                    result.Error = new ServiceError { ErrorMessage = "Error during UpdateTriggeredAction." };
                }
            }

            return Ok(result);
        }

        /// <summary>
        /// Uses the same existence and ownership checks as update. The delete is tagged with
        /// DeleteMethodType.User and goes through the configuration manager rather than the
        /// repository.
        /// </summary>
        [HttpPost]
        [Route("api/triggered-action/delete")]
        public IHttpActionResult DeleteTriggeredAction([FromBody] TriggeredActionReferenceDTO model)
        {
            var result = new ServiceResponse<bool>();
            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    var triggeredAction = unitOfWork.TriggeredActionsRepository.GetByID(model.Id);
                    if (triggeredAction == null)
                    {
                        result.Error = new ServiceError { ErrorMessage = "Triggered action does not exist." };
                    }
                    else if (triggeredAction.SolutionId != model.SolutionId)
                    {
                        result.Error = new ServiceError { ErrorMessage = "Cannot find the triggered action." };
                    }
                    else
                    {
                        var configurationManager = new TriggeredActionsConfigurationManager(triggeredAction, unitOfWork, QueueManager);

                        configurationManager.Delete(DeleteMethodType.User);

                        result.Result = true;
                    }
                }
                catch (Exception)
                {
                    result.Error = new ServiceError { ErrorMessage = "Error during DeleteTriggeredAction." };
                }
            }
            return Ok(result);
        }

        [HttpPost]
        [Route("api/triggered-action/disable")]
        public IHttpActionResult DisableTriggeredAction([FromBody] TriggeredActionReferenceDTO model)
        {
            var result = new ServiceResponse<bool>();

            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    var triggeredAction = unitOfWork.TriggeredActionsRepository.GetByID(model.Id);
                    if (triggeredAction == null)
                    {
                        result.Error = new ServiceError { ErrorMessage = "Triggered action does not exist." };
                    }
                    else if (triggeredAction.SolutionId != model.SolutionId)
                    {
                        result.Error = new ServiceError { ErrorMessage = "Cannot find the triggered action." };
                    }
                    else
                    {
                        var configurationManager = new TriggeredActionsConfigurationManager(triggeredAction, unitOfWork, QueueManager);
                        // The flag is passed as false for requests made through this endpoint.
                        configurationManager.Disable(false);
                        result.Result = true;
                    }
                }
                catch (Exception)
                {
                    result.Error = new ServiceError { ErrorMessage = "Error during DisableTriggeredAction." };
                }
            }
            return Ok(result);
        }

        /// <summary>
        /// Counts distinct attempt numbers, not log rows. For example, rows with attempts 1, 1, 2
        /// and 3 give 3, which is the same unit that GetHistoryInternal pages by.
        /// </summary>
        [HttpGet]
        [Route("api/triggered-action/history/{id}/count")]
        public IHttpActionResult GetHistoryLogsCount(int id)
        {
            var result = new ServiceResponse<int>();

            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    result.Result = unitOfWork.TAHistoryLogsRepository.GetByTriggeredActionId(id)
                                        .Select(h => h.AttemptNumber).Distinct().Count();
                }
                catch (Exception)
                {
                    result.Error = new ServiceError { ErrorMessage = "Error during retrieve h istory logs count." };
                }
            }

            return Ok(result);
        }

        /// <summary>
        /// index is the number of attempts to skip back from the latest, and perPage is how many
        /// attempts to return. When no time zone id is given, one is derived from utcOffset.
        /// </summary>
        [HttpGet]
        [Route("api/triggered-action/history/{id}")]
        public IHttpActionResult LoadHistory(int id, int index, string timeZoneId = "", int perPage = 10, int utcOffset = 0)
        {
            if (String.IsNullOrEmpty(timeZoneId))
            {
                timeZoneId = GetTimeZoneId(utcOffset);
            }

            var result = new ServiceResponse<List<TriggeredActionHistoryModel>>();

            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    result.Result = GetHistoryInternal(unitOfWork, id, index, perPage, timeZoneId);
                }
                catch (Exception)
                {
                    result.Error = new ServiceError { ErrorMessage = "Error during loading history." };
                }
            }

            return Ok(result);
        }

        /// <summary>
        /// Builds a plain-text attachment of history rows in memory. The number of attempts
        /// exported comes from GetExportHistoryExecutions, and they are read from the latest
        /// attempt backwards.
        /// </summary>
        [HttpGet]
        [Route("api/triggered-action/export/history/{id}")]
        public HttpResponseMessage ExportHistory(int id, string timeZoneId = "", int utcOffset = 0)
        {
            if (String.IsNullOrEmpty(timeZoneId))
            {
                timeZoneId = GetTimeZoneId(utcOffset);
            }

            using (var unitOfWork = new UnitOfWork())
            {
                var countOfWrites = GetExportHistoryExecutions();
                var fileName = HistoryLogsFileWriter.GetExportHistoryFileName(unitOfWork.TriggeredActionsRepository.GetById(id));
                // Starting at index 0 means the newest row gets the first-time execution info,
                // just as the first page of LoadHistory does.
                var items = GetHistoryInternal(unitOfWork, id, 0, countOfWrites, timeZoneId);

                using (var memoryStream = new MemoryStream())
                {
                    // The StreamWriter is disposed before ToArray is read, which flushes its
                    // buffer into the stream; MemoryStream.ToArray still works after the stream is
                    // closed. Encoding.UTF8 writes a byte order mark at the start.
                    using (var writer = new StreamWriter(memoryStream, Encoding.UTF8))
                    {
                        foreach (var item in items)
                        {
                            // Only the first matching flag in this chain adds a suffix, so the
                            // order decides the label when several flags match. The combined
                            // created-and-updated check comes before the single ones so that it is
                            // not labelled by a narrower flag.
                            if (item.Trigger.HasFlag(TriggerType.ItemCreatedAndUpdated))
                            {
                                item.Message += " - Item Added & Updated";
                            }
                            else if (item.Trigger.HasFlag(TriggerType.ItemCreated))
                            {
                                item.Message += " - Item Added";
                            }
                            else if (item.Trigger.HasFlag(TriggerType.ItemUpdated))
                            {
                                item.Message += " - Item Updated";
                            }
                            else if (item.Trigger.HasFlag(TriggerType.FolderCreated))
                            {
                                item.Message += " - Folder Added";
                            }
                            else if (item.Trigger.HasFlag(TriggerType.WebRequest))
                            {
                                item.Message += " - HTTP Request";
                            }

                            HistoryLogsFileWriter.WriteHistoryLog(writer, item);
                        }
                    }

                    // The body is copied out as a byte array, so the response does not depend on
                    // the memory stream that is disposed when this block ends.
                    var response = new HttpResponseMessage(HttpStatusCode.OK)
                    {
                        Content = new ByteArrayContent(memoryStream.ToArray())
                    };
                    response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
                    response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                    {
                        FileName = fileName ?? ""
                    };

                    return response;
                }
            }
        }

        /// <summary>
        /// Returns user errors ten at a time, ordered by Id. index counts items to skip, not pages,
        /// and null means 0; for example, index 20 returns the 21st to 30th errors.
        /// </summary>
        [HttpGet]
        [Route("api/triggered-action/{id}/errors")]
        public IHttpActionResult GetInitializationUserErrors(int id, int? index)
        {
            var result = new ServiceResponse<List<ErrorModel>>();
            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    var skipItems = index ?? 0;

                    var models = unitOfWork.UserErrorRepository.GetQueryable(CalculationType.TriggeredAction, id)
                        .OrderBy(x => x.Id)
                        .Skip(skipItems)
                        .Take(10)
                        .ToList()
                        .Select(x => new ErrorModel
                        {
                            Id = x.Id,
                            Message = x.ErrorMessage,
                            CorrelationId = x.CorrelationId.ToString()
                        }).ToList();

                    result.Result = models;
                }
                catch (Exception)
                {
                    result.Error = new ServiceError { ErrorMessage = "An error occurred while loading initialization errors" };
                }
                return Ok(result);
            }
        }

        [HttpDelete]
        [Route("api/triggered-action/errors/{id}")]
        public IHttpActionResult DeleteErrorById(int id)
        {
            var result = new ServiceResponse<bool>();
            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    // Save is needed to commit the removal; an exception from either call is
                    // answered with the error message and Result left false.
                    unitOfWork.UserErrorRepository.DeleteById(id);
                    unitOfWork.Save();

                    result.Result = true;
                }
                catch (Exception)
                {
                    result.Error = new ServiceError { ErrorMessage = "Error during deleting initialization error." };
                }
                return Ok(result);
            }
        }

        /// <summary>
        /// For an existing action, this returns its stored reference id and the API key read from
        /// its DataJSON. For an unknown reference id, it makes up a new id and a new key without
        /// saving anything, and both feed the full trigger URL.
        /// </summary>
        [HttpGet]
        [Route("api/triggered-action/trigger/get")]
        public IHttpActionResult GetTriggerData(Guid referenceId)
        {
            var result = new ServiceResponse<TriggeredActionHttpTriggerModel>();
            using (var unitOfWork = new UnitOfWork())
            {
                try
                {
                    var triggerModel = new TriggeredActionHttpTriggerModel();

                    var triggeredAction = unitOfWork.TriggeredActionsRepository.GetByReferenceId(referenceId);
                    if (triggeredAction != null)
                    {
                        triggerModel.ReferenceId = referenceId;
                        var jsonDataModel = TriggeredActionJsonDataModel.Deserialize(triggeredAction.DataJSON);
                        triggerModel.APIKey = jsonDataModel.APIKey;
                    }
                    else
                    {
                        triggerModel.ReferenceId = GuidIdUtility.GenerateGuiId();
                        triggerModel.APIKey = UrlKeysGenerator.GenerateBase64Key();
                    }

                    triggerModel.FullURL = HttpTriggerUrlProvider.GetFullHttpTriggerUrl(triggerModel.ReferenceId, triggerModel.APIKey);
                    result.Result = triggerModel;
                }
                catch (Exception)
                {
                    result.Error = new ServiceError { ErrorMessage = "An error occurred while loading HTTP trigger data" };
                }
                return Ok(result);
            }
        }

        /// <summary>
        /// When an action has this reference id, a new key is generated, returned and saved.
        /// Otherwise a key is generated for the given id and returned without being stored.
        /// </summary>
        [HttpGet]
        [Route("api/triggered-action/trigger/renewkey")]
        public IHttpActionResult RenewTriggerApiKey(Guid referenceId)
        {
            var result = new ServiceResponse<TriggeredActionHttpTriggerModel>();
            try
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    var triggeredAction = unitOfWork.TriggeredActionsRepository.GetByReferenceId(referenceId);
                    if (triggeredAction != null)
                    {
                        var apiKey = UrlKeysGenerator.GenerateBase64Key();
                        var fullUrl = HttpTriggerUrlProvider.GetFullHttpTriggerUrl(referenceId, apiKey);
                        result.Result = new TriggeredActionHttpTriggerModel()
                        {
                            ReferenceId = referenceId,
                            APIKey = apiKey,
                            FullURL = fullUrl
                        };

                        // DataJSON is replaced by a new model that has only APIKey set, so any
                        // other values in the previous JSON are not carried over.
                        var jsonDataModel = new TriggeredActionJsonDataModel()
                        {
                            APIKey = apiKey
                        };

                        triggeredAction.DataJSON = jsonDataModel.Serialize();

                        unitOfWork.Save();
                    }
                    else
                    {
                        var apiKey = UrlKeysGenerator.GenerateBase64Key();
                        var fullUrl = HttpTriggerUrlProvider.GetFullHttpTriggerUrl(referenceId, apiKey);
                        result.Result = new TriggeredActionHttpTriggerModel()
                        {
                            ReferenceId = referenceId,
                            APIKey = apiKey,
                            FullURL = fullUrl
                        };
                    }
                }
            }
            catch (Exception)
            {
                result.Error = new ServiceError { ErrorMessage = "An error occurred while generating HTTP trigger API key" };
            }
            return Ok(result);
        }

        /// <summary>
        /// Checks run in order and the first failure decides the message; for example, a
        /// 151-character Title reports the title length even if TargetListUrl is also empty.
        /// Description may be empty but not longer than 256 characters.
        /// </summary>
        protected bool ValidateTriggeredAction(TriggeredActionDTO triggeredActionModel, out string error)
        {
            bool isValid = false;
            error = String.Empty;

            if (String.IsNullOrEmpty(triggeredActionModel.Title))
            {
                error = "Title field is required.";
            }
            else if (triggeredActionModel.Title.Length > 150)
            {
                error = "Title max length is 150 symbols.";
            }
            else if (!String.IsNullOrEmpty(triggeredActionModel.Description) && triggeredActionModel.Description.Length > 256)
            {
                error = "Description max length is 256 symbols.";
            }
            else if (String.IsNullOrEmpty(triggeredActionModel.TargetListUrl))
            {
                error = "TargetListUrl field is required.";
            }
            else if (triggeredActionModel.Trigger == TriggerType.None)
            {
                error = "Trigger field is required.";
            }
            else
            {
                isValid = true;
            }
            return isValid;
        }

        /// <summary>
        /// Turns index and perPage into a window of attempt numbers that ends at the latest
        /// attempt. With a last attempt of 25, index 0 and perPage 10 give to = 26 and from = 16,
        /// so attempts 16 to 25 are returned newest first; index 10 then gives attempts 6 to 15.
        /// Because the window counts attempts, a page may hold more than perPage rows when one
        /// attempt has several.
        /// </summary>
        public List<TriggeredActionHistoryModel> GetHistoryInternal(UnitOfWork unitOfWork, int id, int index, int perPage, string timeZoneId)
        {
            var result = new List<TriggeredActionHistoryModel>();

            var lastAttemptNumber = unitOfWork.TAHistoryLogsRepository.GetLastAttemptNumber(id);
            var toAttemptNumber = (lastAttemptNumber + 1) - index;
            var fromAttemptNumber = toAttemptNumber - perPage;

            var TAhistoryItems = unitOfWork.TAHistoryLogsRepository.GetByTriggeredActionId(id).Where(h => h.AttemptNumber >= fromAttemptNumber && h.AttemptNumber < toAttemptNumber).OrderByDescending(h => h.AttemptNumber).ToList();

            bool useFirstTimeExecutionInfo = true;
            foreach (var historyLog in TAhistoryItems)
            {
                // Only a trigger exactly equal to WebRequest is shown as HTTP history; every other
                // value, including combinations, is shown as an action.
                var historyType = historyLog.Trigger == TriggerType.WebRequest ? TriggeringActionHistoryType.HTTP : TriggeringActionHistoryType.Action;
                var historyModel = new TriggeredActionHistoryModel()
                {
                    HistoryType = historyType,
                    Trigger = historyLog.Trigger,
                };

                // Only the first row of the first page, where index is 0, gets first-time
                // execution info; the flag is cleared after the first pass of the loop.
                PopulateBaseHistoryLog(historyModel, historyLog, timeZoneId, index == 0 && useFirstTimeExecutionInfo);
                result.Add(historyModel);

                useFirstTimeExecutionInfo = false;
            }

            return result;
        }

        /// <summary>
        /// utcOffset is in minutes with the sign inverted, so 300 matches a zone at UTC−5 and −120
        /// matches UTC+2. The first system zone whose offset at the current time matches wins,
        /// which takes daylight saving into account for now only. If no zone matches,
        /// FirstOrDefault returns null and reading Id throws.
        /// </summary>
        private string GetTimeZoneId(int utcOffset)
        {
            var dtNow = DateTime.Now;
            var timeZoneId = TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(
                tz => tz.GetUtcOffset(dtNow) == -TimeSpan.FromMinutes(utcOffset)).Id;

            return timeZoneId;
        }
    }
}
