/// <summary>
/// A whole number that can be read and set, such as a timeout in seconds.
/// </summary>
internal interface ICounter
{
    int GetCount();

    void SetCount(int value);
}
