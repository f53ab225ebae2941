/// <summary>
/// Contract for a component whose work is started by one Execute call.
/// </summary>
internal interface INotifier
{
    void Execute();
}
