namespace zenririx.SPApps.Common.ServerExpressions
{
    /// <summary>
    /// The tag of a load line of a script block: // <script href="file.js"></script>.
    /// </summary>
    public static class ConstsLoopExpressions
    {
        public const string LoopExpressionScript = "<script";
        public const string LoopExpressionScriptHrefAttribute = "href";
    }
}
