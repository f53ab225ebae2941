namespace zenririx.SPApps.Common.ServerExpressions
{
    /// <summary>
    /// The manifest resource name of the common script, after the assembly name.
    /// </summary>
    public static class ConstsJavaScriptEngineBase
    {
        public const string CommonJSFilename = ".Scripts.Common.js";
    }
}
