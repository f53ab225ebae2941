/*
 * Pairs each family of retryable actions with the code that labels and tracks it, and maps three
 * configuration kinds to the SharePoint list they concern. CalculationNotifier and
 * TriggeredActionNotifier derive from FailedActionRetryJob. Each registers the action types it
 * handles in its constructor, renders an action as a type/id label and emits a telemetry event at
 * the start and end of a run. The three list-id providers derive from SharePointSessionBase. Each
 * supplies the list id for one configuration kind and is tagged through ActionTypes with its
 * matching action type.
 */
using System;
using System.Collections.Generic;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;

internal sealed class CalculationNotifier : FailedActionRetryJob<CalculationBase>
{
    public CalculationNotifier() : base()
    {
        // Registers sixteen types: average, sum and count for triggered, scheduled and
        // HTTP-triggered flows, for webhook list aggregations and for site-column aggregations,
        // plus the metadata inheritance webhook.
        this.SetActionTypes(new List<ActionType>() {
          ActionType.FlowRun_SPN_AvgApplyOnTriggeredFlow,
          ActionType.FlowRun_SPN_SumApplyOnTriggeredFlow,
          ActionType.FlowRun_SPN_CountApplyOnTriggeredFlow,
          ActionType.FlowRun_SPN_AvgApplyOnScheduledFlow,
          ActionType.FlowRun_SPN_SumApplyOnScheduledFlow,
          ActionType.FlowRun_SPN_CountApplyOnScheduledFlow,
          ActionType.WebhookApplied_Aggregation_Avg,
          ActionType.WebhookApplied_Aggregation_Sum,
          ActionType.WebhookApplied_Aggregation_Count,
          ActionType.MetadataInheritanceCalculationForWebhook,
          ActionType.FlowRun_SPN_AvgApplyOnHttpTriggeredFlow,
          ActionType.FlowRun_SPN_SumApplyOnHttpTriggeredFlow,
          ActionType.FlowRun_SPN_CountApplyOnHttpTriggeredFlow,
          ActionType.WebhookApplied_SiteColumn_Aggregation_Avg,
          ActionType.WebhookApplied_SiteColumn_Aggregation_Sum,
          ActionType.WebhookApplied_SiteColumn_Aggregation_Count
        });
    }
    /// <summary>
    /// baseDetails is ignored; the label is the enum name and id, so a sum aggregation with Id 17
    /// yields WebhookApplied_Aggregation_Sum/17.
    /// </summary>
    protected override string AppendActionLog(string baseDetails, CalculationBase action)
    {
        return string.Format("{0}/{1}", action.Type, action.Id);
    }

    protected override void TrackRunStart(TelemetryInfo info)
    {
        TelemetryLogger.TrackEvent(StringTable.Get(-405389257), info);
    }

    protected override void TrackRunEnd(TelemetryInfo info)
    {
        TelemetryLogger.TrackEvent(StringTable.Get(-405388857), info);
    }
}

[ActionTypes(new ActionType[] { ActionType.MetadataInheritanceCalculationForWebhook })]
internal sealed class MetadataInheritanceListIdProvider : SharePointSessionBase<MetadataInheritance>
{
    public MetadataInheritanceListIdProvider(MetadataInheritance configuration) : base(configuration)
    {
    }

    // Metadata inheritance uses the list it writes to, not its source list.
    protected override Guid GetListId(MetadataInheritance action)
    {
        return action.TargetListId;
    }
}

internal sealed class TriggeredActionNotifier : FailedActionRetryJob<TriggeringActionBase>
{
    public TriggeredActionNotifier() : base()
    {
        this.SetActionTypes(new List<ActionType>() {
          ActionType.FlowRun_SPN_TriggeringApplyOnTriggeredFlow,
          ActionType.FlowRun_SPN_TriggeringApplyOnScheduledFlow,
          ActionType.TriggeringCalculationForWebhook,
          ActionType.HttpTriggeringCalculation,
          ActionType.WebhookApplied_SiteColumn_Triggering
        });
    }
    protected override string AppendActionLog(string baseDetails, TriggeringActionBase action)
    {
        // The cast requires every action reaching this job to be a TriggeredAction; the label then
        // uses its Id, for example HttpTriggeringCalculation/5.
        TriggeredAction TriggeredAction = (TriggeredAction)action;
        return string.Format("{0}/{1}", action.Type, TriggeredAction.Id);
    }

    protected override void TrackRunStart(TelemetryInfo info)
    {
        TelemetryLogger.TrackEvent(StringTable.Get(-405388620), info);
    }

    protected override void TrackRunEnd(TelemetryInfo info)
    {
        TelemetryLogger.TrackEvent(StringTable.Get(-405388722), info);
    }
}

[ActionTypes(new ActionType[] { ActionType.TriggeringCalculationForWebhook })]
internal sealed class TriggeredActionListIdProvider : SharePointSessionBase<TriggeredAction>
{
    public TriggeredActionListIdProvider(TriggeredAction configuration) : base(configuration)
    {
    }

    protected override Guid GetListId(TriggeredAction action)
    {
        return action.TargetListId;
    }
}

[ActionTypes(new ActionType[] { ActionType.WebhookApplied_Aggregation_Avg })]
internal sealed class AggregationListIdProvider : SharePointSessionBase<Aggregation>
{
    public AggregationListIdProvider(Aggregation configuration) : base(configuration)
    {
    }

    // Aggregations are keyed by their source list, whereas the other two providers use the target
    // list.
    protected override Guid GetListId(Aggregation action)
    {
        return action.SourceListId;
    }
}
