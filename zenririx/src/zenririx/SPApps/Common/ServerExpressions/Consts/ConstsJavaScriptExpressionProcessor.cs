namespace zenririx.SPApps.Common.ServerExpressions
{
    /// <summary>
    /// The extension a script file loaded by an expression must have.
    /// </summary>
    public static class ConstsJavaScriptExpressionProcessor
    {
        public const string JavaScriptExpressionExtension = ".js";
    }
}
