namespace zenririx.SPApps.Common.ServerExpressions
{
    /// <summary>
    /// A power expression whose body starts with a placeholder or a block is wrapped in a block, so its completion value is the result.
    /// </summary>
    public static class ConstsPowerExpressionString
    {
        public const string MapPowerExpressionToJavaScriptExpressionPrefix = "{";
    }
}
