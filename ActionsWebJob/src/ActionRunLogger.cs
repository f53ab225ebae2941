/*
 * Logs an action's details to the wrapped writer, then hands the action to a handler that runs in
 * the background. ActionFactory picks the handler from the action type. An ActionInfo carries the
 * id, whether the action had failed or was left in progress, and a cancellation token from
 * ActionsCancellationManager. RunAction does not wait for the handler, so the "Finished" line is
 * written once the work is queued, not when it completes.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions;
using zenririx.SPNotifications.ActionsWebJob.ActionsCancellation;
using System.IO;
using System.Threading.Tasks;
using zenririx.SPNotifications.DataAccess.Entities;

internal sealed class ActionRunLogger : TextWriterBase
    {
        private readonly string TenantId;

        public ActionRunLogger(TextWriter writer, string tenantId)
            : base(writer)
        {
            TenantId = tenantId;
        }

        public void RunAction(Action action)
        {
            GetWriter().WriteLine("==========================Started action processing==========================");
            GetWriter().WriteLine("Action Type is {0}", action.ActionType);
            GetWriter().WriteLine("Action Id is {0}", action.Id);
            GetWriter().WriteLine("Action status is {0}", action.Status);
            GetWriter().WriteLine("Action TenantId is {0}", action.TenantId);
            GetWriter().WriteLine("ActionsCancellationManager.GetCount(): {0}", ActionsCancellationManager.GetCount());

            ActionFactory actionsHandlerFactory = new ActionFactory();
            BaseAction actionHandler = actionsHandlerFactory.CreateAction(action.ActionType);

            ActionInfo actionInfo = new ActionInfo();
            actionInfo.ActionId = action.Id;
            // An action still marked in progress is treated like a failed one, so the handler sees
            // WasFailed true in either case.
            actionInfo.WasFailed = action.IsFailed() || action.IsInProgress();
            // The token is registered under the action's id and type before the handler starts, so
            // the action can be cancelled as soon as it runs.
            actionInfo.CancellationToken = ActionsCancellationManager.AddActionCancellation(action.Id, action.ActionType);

            // Not awaited: RunAction returns at once while the handler's Execute runs on the
            // thread pool.
            Task.Run(
                async () =>
                {
                    await Task.Run(() => actionHandler.Execute(actionInfo));
                });

            GetWriter().WriteLine("==========================Finished action processing==========================");
        }
    }
