/*
 * Processes one stored HTTP trigger record per call, running its linked triggered action inside a
 * single unit of work. ProcessAsync loads the record, checks which job instance owns it, and hands
 * off to ExecuteHttpTriggerActionAsync. That method refuses disabled or uninitialized actions,
 * otherwise builds the action tree, execution context and placeholder providers and runs them.
 * Request files are deleted afterward on every path. ProcessAsync then marks the record completed,
 * or failed if anything was thrown, and saves the unit of work, with telemetry recording start,
 * duration and outcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.Common.TriggeringActions.Logger.TriggeredActions;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.HttpTrigger;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPNotifications.Common.Expressions.PlaceHolders;
using zenririx.CSOM.DataProviders;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.Common.Providers.HttpTrigger;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.HttpTrigger;

internal sealed class HttpTriggerProcessor
{
    /// <summary>
    /// This method loads the HTTP Trigger Action with the given id and runs it if it belongs to this web job.
    /// </summary>
    internal async Task ProcessAsync(int id)
    {
        // The stopwatch starts before loading, so the reported duration includes the database
        // lookup and the final save.
        var stopWatch = new Stopwatch();
        stopWatch.Start();
        using (var unitOfWork = new UnitOfWork())
        {
            var action = unitOfWork.HttpTriggerActionsRepository.GetByID(id);
            try
            {
                // Telemetry is built before the null check, so a missing record still logs a start
                // event carrying the requested id.
                var additionalProperties = GetTelemetryInfo(action, GetType().Name, id);
                additionalProperties.Properties[Settings.GetString(-300278941)] = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                TelemetryLogger.TrackEvent(Settings.GetString(-300278925), additionalProperties);

                if (action == null)
                    return;

                // if it is for this web job
                var jobInstanceId = Environment.GetEnvironmentVariable(Settings.GetString(-300279324)) ?? Settings.GetString(-300279346);
                // Records owned by a different job instance return here without any status change,
                // leaving them for the instance whose id matches, compared case-insensitively.
                if (!action.JobInstanceId.Equals(jobInstanceId, StringComparison.OrdinalIgnoreCase))
                    return;

                // A disabled or uninitialized triggered action returns normally from this call, so
                // the record is still marked completed below; only exceptions reach the failed
                // branch.
                await ExecuteHttpTriggerActionAsync(unitOfWork, action); 

                unitOfWork.HttpTriggerActionsRepository.MakeCompleted(action);
                unitOfWork.Save();

                LogTelemetry(stopWatch, action, null);
            }
            catch (Exception ex)
            {
                // This is also where exceptions rethrown from ExecuteHttpTriggerActionAsync end
                // up, after that method has already logged them and marked the triggered action
                // failed.
                LogTelemetry(stopWatch, action, ex);
                unitOfWork.HttpTriggerActionsRepository.MarkAsFailed(action.Id);
                unitOfWork.Save();
            }
        }
    }

    /// <summary>
    /// Turns the flat configuration rows, each with its parent id and order, into ActionInfo items
    /// and lets ActionTypesProvider link them into a tree.
    /// </summary>
    private List<BaseActionData> BuildActionTree(TriggeredAction action)
    {
        var actions = action.ExecutingConfigurations.Select(x =>
            new ActionInfo(x.Id, x.ActionConfigurationInfo, x.ParentActionId, x.Order)
            {
                Id = x.Id,
                ParentActionId = x.ParentActionId,
                Order = x.Order,
                ActionConfigurationInfo = x.ActionConfigurationInfo
            }).ToList();

        return ActionTypesProvider.BuildActionsTree(actions);
    }

    /// <summary>
    /// Stops the shared stopwatch, so it is called once per run. A success event is sent only when
    /// the record exists and there is no exception; an exception is always tracked, with bare
    /// properties if the record is null.
    /// </summary>
    private void LogTelemetry(Stopwatch stopwatch, HttpTriggerAction httpTriggerAction, Exception ex)
    {
        stopwatch.Stop();
        TelemetryInfo additionalProperties = new TelemetryInfo();
        if (httpTriggerAction != null)
        {
            additionalProperties = GetTelemetryInfo(httpTriggerAction, GetType().Name, 0);
            // Elapsed time goes in as a metric in seconds, e.g. 2.5 for a run of 2500 ms.
            additionalProperties.Metrics[Settings.GetString(-300278958)] = stopwatch.Elapsed.TotalSeconds;

            if (ex == null)
            {
                TelemetryLogger.TrackEvent(Settings.GetString(-300279129), additionalProperties);
                return;
            }
        }

        if (ex != null)
            TelemetryLogger.TrackException(ex, additionalProperties);
    }

    /// <summary>
    /// Gives the full property set from the record when it exists; otherwise only the type name and
    /// the requested id. LogTelemetry passes id 0, but only with a non-null record, so that id is
    /// never used.
    /// </summary>
    private TelemetryInfo GetTelemetryInfo(HttpTriggerAction action, String actionType, int id)
    {
        if (action != null)
        {
            var additionalProperties = new TelemetryInfo();
            additionalProperties.Properties[Settings.GetString(-300279144)] = actionType;
            additionalProperties.Properties[Settings.GetString(-300279063)] = action.Id.ToString();
            additionalProperties.Properties[Settings.GetString(-300279048)] = action.TriggeredActionId.ToString();
            additionalProperties.Properties[Settings.GetString(-300279380)] = action.TenantId.ToString();
            additionalProperties.Properties[Settings.GetString(-300279104)] = action.Status.ToString();
            return additionalProperties;
        }

        var additionalProperties1 = new TelemetryInfo();
        additionalProperties1.Properties[Settings.GetString(-300279144)] = actionType;
        additionalProperties1.Properties[Settings.GetString(-300279063)] = id.ToString();
        return additionalProperties1;
    }

    /// <summary>
    /// This method executes HTTP Trigger Action
    /// </summary>
    private async Task ExecuteHttpTriggerActionAsync(UnitOfWork unitOfWork, HttpTriggerAction httpTriggerAction)
    {
        // The triggered action holds the actual work; the HTTP trigger record only supplies
        // request data and the link.
        var triggeredAction = unitOfWork.TriggeredActionsRepository.GetById(httpTriggerAction.TriggeredActionId);
        var runCompleted = false;
        var info = InfoModel.FromJson(triggeredAction.Info);
        // The info checks apply only when info is present; Disabled is checked either way.
        if (info != null && (!info.InitializationCompleted || info.Disabling) || triggeredAction.Disabled)
        {
            IActionHistoryLogger logger = new TriggeredActionHistoryLogger(triggeredAction);
            var message = string.Empty;
            // If Disabled is false, the condition above was met through info, so info is non-null
            // in the branches below.
            if (triggeredAction.Disabled)
                message = Settings.GetString(-300279719);
            else if (info.Disabling)
                message = Settings.GetString(-300278864);
            else if (info.HasErrors)
                message = info.Error;
            else if (!info.InitializationCompleted)
                message = Settings.GetString(-300278814);

            // An empty message, for example when initialization completed but no branch matched,
            // gets a fixed text; otherwise the message is appended to a fixed prefix.
            var guidMessage = string.IsNullOrEmpty(message) ? Settings.GetString(-300279028) : Settings.GetString(-300278820) + message;
            logger.LogFailed(new Exception(guidMessage));

            // Cleanup also runs on this early return, so uploaded request files are removed even
            // when nothing executes.
            LogExceptionDetails(triggeredAction, httpTriggerAction);
            return;
        }

        try
        {
            try
            {
                var runInfo = new TriggeredActionRunInfo
                {
                    TriggeredActionId = triggeredAction.Id,
                    Trigger = triggeredAction.Trigger,
                    ActionsTree = BuildActionTree(triggeredAction),
                    TriggeredActionEntity = triggeredAction
                };

                using (var context = new ClientContextProvider(triggeredAction, true).GetContext())
                {
                    // The loaded list isn't kept; an exception from this lookup goes to the catch
                    // below like any other step.
                    new ListDataProvider(context).LoadByIdOrTitle(triggeredAction.TargetListId.ToString(), x => x.Title);
                                
                    var tiggerActionData = HttpTriggerActionJsonDataModel.Deserialize(httpTriggerAction.DataJSON);
                    // Each stored file reference is wrapped so the action runner can reach the
                    // files through the file provider.
                    var requestFiles = tiggerActionData.RequestFiles.Select(x => new HttpTriggerRequestFile(x)).ToArray();

                    var fileProvider = HttpTriggerFileProviderFactory.GetHttpTriggerFileProvider();
                    var httpTriggerDataProvider =
                         new HttpTriggerExecutionDataProvider()
                         {
                             RequestHeaders = tiggerActionData.RequestHeaders,
                             RequestBody = tiggerActionData.RequestBody,
                             RequestFilesContainerId = tiggerActionData.RequestFilesContainerId,
                             RequestFiles = requestFiles,

                             ReferenceId = triggeredAction.ReferenceId,
                             FileProvider = fileProvider
                         };

                    // The same client context is used for both ClientContext and
                    // AppPrincialContext.
                    var executionContext = new zenririx.SPApps.Common.ServerActions.ExecutionContext
                    {
                        TenantId = triggeredAction.TenantId,
                        ClientContext = context,
                        AppPrincialContext = context,
                        WebUrl = context.Url,
                        SolutionId = triggeredAction.SolutionId,
                        ExternalDataProvider = new ActionExecutionExternalDataProvider(),
                        HttpTriggerDataProvider = httpTriggerDataProvider
                    };

                    // An empty field map means no list fields are registered for placeholder
                    // lookup in this run.
                    var placeHolderProvidersFacory = new FieldsPlaceHoldersFactory(new Dictionary<String, zenririx.SPApps.Common.ServerExpressions.FieldsInfo.FieldInfo>());
                    var contextsProvider = new NotificationsPlaceHoldersContextsProvider(placeHolderProvidersFacory, zenririx.Common.ServiceData.Calculations.CalculatedExpression.ExpressionAcceleratorType.SQL);
                    var actionRunner = new TriggeredActionRunner(triggeredAction.TargetListId, contextsProvider, runInfo);

                    // The execution context must be set before ExecuteAsync, since it carries the
                    // client context and request data.
                    actionRunner.SetExecutionContext(executionContext);

                    var allActionsSuccessfullyStarted = await actionRunner.ExecuteAsync();
                    // runCompleted stays false unless ExecuteAsync returns; if MarkAsCompleted
                    // then throws, the telemetry below reports true.
                    runCompleted = allActionsSuccessfullyStarted;
                    // No save happens here; ProcessAsync saves the same unit of work after this
                    // method returns or throws.
                    unitOfWork.TriggeredActionsRepository.MarkAsCompleted(triggeredAction.Id);
                }
            }
            catch (Exception ex)
            {
                IActionHistoryLogger logger = new TriggeredActionHistoryLogger(triggeredAction);
                logger.LogFailed(Settings.GetString(-300279593), ex);
                // The triggered action is marked failed before rethrowing, so both it and the HTTP
                // trigger record end up failed.
                unitOfWork.TriggeredActionsRepository.MarkFailed(triggeredAction.Id, true);
                TelemetryLogger.TrackException(ex, new Dictionary<string, string>
                {
                    {Settings.GetString(-300279803), Settings.GetString(-300279785)},
                    {Settings.GetString(-300279491), Settings.GetString(-300279593)},
                    {Settings.GetString(-300279690), triggeredAction.TargetListId.ToString()},
                    {Settings.GetString(-300279402), runCompleted.ToString()},
                });
                // Rethrowing lets ProcessAsync mark the HTTP trigger record failed; the finally
                // block runs cleanup first.
                throw;
            }
        }
        finally
        {
            LogExceptionDetails(triggeredAction, httpTriggerAction);
        }
    }

    /// <summary>
    /// Deletes the request files uploaded with the record and never throws. Files are removed only
    /// when a container id is set and at least one file is listed. Each delete failure is tracked
    /// on its own and the loop continues with the remaining files; failures in deserializing or
    /// getting the provider are caught by the outer handler.
    /// </summary>
    private void LogExceptionDetails(TriggeredAction action, HttpTriggerAction httpTriggerAction)
    {
        try
        {
            var triggerActionData = HttpTriggerActionJsonDataModel.Deserialize(httpTriggerAction.DataJSON);

            if ((triggerActionData.RequestFilesContainerId != Guid.Empty) && (triggerActionData.RequestFiles.Count > 0))
            {
                var fileProvider = HttpTriggerFileProviderFactory.GetHttpTriggerFileProvider();
                foreach (var fileRef in triggerActionData.RequestFiles)
                {
                    var filePath = fileProvider.GetFilePath(fileRef.Name, action.SolutionId, action.ReferenceId, triggerActionData.RequestFilesContainerId);
                    try
                    {
                        fileProvider.DeleteFile(filePath);
                    }
                    catch (Exception ex1)
                    {
                        TelemetryLogger.TrackException(ex1, new Dictionary<string, string>
                        {
                            {Settings.GetString(-300279491), Settings.GetString(-300279075)},
                            {Settings.GetString(-300279048), httpTriggerAction.TriggeredActionId.ToString()},
                            {Settings.GetString(-300279294), fileRef.Name},
                            {Settings.GetString(-300279279), filePath},
                            {Settings.GetString(-300279200), action.SolutionId.ToString()},
                            {Settings.GetString(-300279183), action.ReferenceId.ToString()},
                            {Settings.GetString(-300279214), triggerActionData.RequestFilesContainerId.ToString()}
                        });
                    }
                }
            }
        }
        catch (Exception ex2)
        {
            TelemetryLogger.TrackException(ex2, new Dictionary<string, string>
            {
                {Settings.GetString(-300279491), Settings.GetString(-300278343)},
                {Settings.GetString(-300278303), httpTriggerAction.Id.ToString()},
                {Settings.GetString(-300279048), httpTriggerAction.TriggeredActionId.ToString()}
            });
        }
    }
}
