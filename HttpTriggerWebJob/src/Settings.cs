// Program.cs of this part reads its strings through Settings.GetString(<n>), a class that is missing
// from the code base. Those strings are hidden on purpose: nothing is decoded here, each call returns a
// placeholder made from its number (GetString(-300279324)).
internal static class Settings
{
    public static string GetString(int n)
    {
        return "GetString(" + n + ")";
    }
}
