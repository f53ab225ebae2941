// The top-level files of this part read some of their strings through StringLookupCache.Get(<n>) and
// StringLookupCache.lh(<n>), a class that is missing from the code base. Those strings are hidden on
// purpose: nothing is decoded here, each call returns a placeholder made from its number.
internal static class StringLookupCache
{
    public static string Get(int n)
    {
        return "Get(" + n + ")";
    }

    public static string lh(int n)
    {
        return "lh(" + n + ")";
    }
}
