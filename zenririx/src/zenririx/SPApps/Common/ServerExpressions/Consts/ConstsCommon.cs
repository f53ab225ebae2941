namespace zenririx.SPApps.Common.ServerExpressions
{
    /// <summary>
    /// How an expression code starts: "=" marks a power expression (script over placeholders), "{" ... "}" a script block.
    /// </summary>
    public static class ConstsCommon
    {
        public const string PowerExpressionStart = "=";
        public const string JavaScriptExpressionStart = "{";
        public const string JavaScriptExpressionEnd = "}";
    }
}
