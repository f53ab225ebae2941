/*
 * Writes a status report for one action to the wrapped writer and then starts that action in the
 * background. It prints the action's type, id, status and tenant, plus the count from
 * ActionsCancellationManager. It then builds the action implementation through ActionFactory and
 * registers a cancellation token under the action id. Finally it hands a state object to Task.Run
 * and writes the last line right after scheduling, without waiting for the run.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions;
using zenririx.SPNotifications.ActionsWebJob.ActionsCancellation;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using System.IO;
using System.Threading.Tasks;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

internal sealed partial class ActionStatusWriter : TextWriterBase
{
    public ActionStatusWriter(TextWriter writer) : base(writer)
    {
    }

    public void WriteActionReport(Action action)
    {
        var state = new ActionReportState();
        state.action = action;

        GetWriter().WriteLine(StringLookupCache.lh(512879376));
        GetWriter().WriteLine(StringLookupCache.lh(512879421), state.action.ActionType);
        GetWriter().WriteLine(StringLookupCache.lh(512879396), state.action.Id);
        GetWriter().WriteLine(StringLookupCache.lh(512879569), state.action.Status);
        GetWriter().WriteLine(StringLookupCache.lh(512879606), state.action.TenantId);
        // The count is read before this action's cancellation is registered further down.
        GetWriter().WriteLine(StringLookupCache.lh(512879519), ActionsCancellationManager.GetCount());

        var actionFactory = new ActionFactory();
        state.baseAction = actionFactory.CreateAction(state.action.ActionType);
        state.actionInfo = new ActionInfo
        {
            ActionId = state.action.Id,
            WasFailed = state.action.IsFailed() || state.action.IsInProgress(),
            CancellationToken = ActionsCancellationManager.AddActionCancellation(state.action.Id, state.action.ActionType)
        };

        // The token is passed to Task.Run as well, so a run cancelled before it starts never
        // begins.
        Task.Run(state.Run, state.actionInfo.CancellationToken);

        GetWriter().WriteLine(StringLookupCache.lh(512879544));
    }

    private sealed partial class ActionReportState
    {
        /// <summary>
        /// These fields are filled before Run is scheduled and are read by the background task
        /// after WriteActionReport has returned.
        /// </summary>
        public ActionInfo actionInfo;
        public BaseAction baseAction;
        public Action action;
    }
}
