/// <summary>
/// Contract for a step that reports readiness, yields a value and can be reset.
/// </summary>
internal interface IJobStep
{
    bool IsReady();

    object GetValue();

    void Reset();
}
