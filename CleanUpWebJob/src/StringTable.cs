// Part 010's jobs read some of their strings (telemetry names, three setting names) through StringTable.Get(<n>)
// and StringTable.fz(<n>), a class that is missing from the code base. Those strings are hidden on purpose:
// nothing is decoded here, each call returns a placeholder made from its number (as 004's StringLookupCache).
internal static partial class StringTable
{
    public static string Get(int n)
    {
        return "Get(" + n + ")";
    }

    public static string fz(int n)
    {
        return "fz(" + n + ")";
    }
}
