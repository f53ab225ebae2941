using System.Threading.Tasks;

/// <summary>
/// The rest of ActionStatusWriter's state: what the background task runs (WriteActionReport starts
/// it with Task.Run), as ActionRunLogger runs its handler.
/// </summary>
internal sealed partial class ActionStatusWriter
{
    private sealed partial class ActionReportState
    {
        public void Run()
        {
            baseAction.Execute(actionInfo);
        }
    }
}
