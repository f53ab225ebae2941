using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Models;
using zenririx.SPApps.Common.ServerUtilities.Extensions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.TriggeringActions.Cancellation;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using zenririx.SPNotifications.SAWebJob.Execution.Quartz;

internal sealed class JobGroupDeleter
{
    private IScheduler scheduler;

    internal JobGroupDeleter(IScheduler scheduler)
    {
        this.scheduler = scheduler;
    }

    internal async Task<bool> DeleteJobsInGroupAsync(string groupName)
    {
        try
        {
            // The "Group." prefix must match JobGroupName in CreateJobConfiguration, so passing an
            // action id finds exactly that action's jobs.
            List<JobKey> jobKeys = (await scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals("Group." + groupName))).ToList();
            // Quartz also removes the triggers attached to deleted jobs, so no old schedule keeps
            // firing.
            return await scheduler.DeleteJobs(jobKeys);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
}

internal sealed class CancellableItemExecutor : GenericActionsExecutor
{
    private readonly Guid configurationId;
    private readonly ConfigurationsCancellationChecker<Guid> cancellationChecker;

    public CancellableItemExecutor(Guid configurationId, ConfigurationsCancellationChecker<Guid> cancellationChecker, List<BaseActionData> actions, IActionHistoryLogger historyLogger, zenririx.SPApps.Common.ServerExpressions.PlaceHoldersContextsProvider placeHoldersContextsProvider, zenririx.CSOM.ColumnDataRetrievers.ColumnDataRetriversProvider columnDataRetriversProvider, zenririx.PartnerPortal.Connectors.ConnectorData.IConnectorDataProvider connectorDataProvider)
        : base(actions, historyLogger, placeHoldersContextsProvider, columnDataRetriversProvider, connectorDataProvider)
    {
        this.configurationId = configurationId;
        this.cancellationChecker = cancellationChecker;
        // The token is read once here; without a checker it is None and never signals.
        base.CancellationToken = cancellationChecker?.GetCancellationToken(configurationId) ?? System.Threading.CancellationToken.None;
    }

    protected override async Task<bool> ProceedItemExecutionAsync(Microsoft.SharePoint.Client.ListItem listItem, EvaluatePlaceholderModel evaluationModel)
    {
        // Checked before each item so that a cancelled configuration stops before the next item
        // begins.
        ThrowIfCancelled(null);
        try
        {
            return await base.ProceedItemExecutionAsync(listItem, evaluationModel);
        }
        catch (OperationCanceledException) when (CancellationToken.IsCancellationRequested)
        {
            // The item id is recorded only if its action had already started. When no reason is
            // found, the original exception is rethrown.
            ThrowIfCancelled(CancelledItemActionStarted ? listItem.Id : (int?)null);
            throw;
        }
    }

    private void ThrowIfCancelled(int? interruptedItemId)
    {
        ConfigurationCancellationReason? reason = cancellationChecker?.GetCancellationReason(configurationId);
        if (reason.HasValue)
        {
            throw new ExecutionCancelledException(StringTable.em(726085665), reason.Value)
            {
                InterruptedItemId = interruptedItemId
            };
        }
    }
}
