namespace zenririx.SPApps.Common.ServerExpressions
{
    /// <summary>
    /// Markers a variable placeholder may end with to test the variable instead of reading it,
    /// e.g. [[@Variables.list_tag_names.?]] is true when the variable is empty or zero-length.
    /// </summary>
    public static class ExpressionOperations
    {
        public const string ZeroOrEmptyTest = "?";
    }
}
