// Part 003 reads one string (CancellableItemExecutor's cancellation message, Actions/AddScheduledAction.2.cs)
// through StringTable.em(<n>). Hidden on purpose: nothing is decoded, the call returns a placeholder made from
// its number, as 010's half of this class (CleanUpWebJob/src/StringTable.cs) does.
internal static partial class StringTable
{
    public static string em(int n)
    {
        return "em(" + n + ")";
    }
}
