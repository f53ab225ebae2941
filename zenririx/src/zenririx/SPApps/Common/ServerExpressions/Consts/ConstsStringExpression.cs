namespace zenririx.SPApps.Common.ServerExpressions
{
    /// <summary>
    /// The delimiters of a placeholder inside expression code, as Expression finds them: "{{key}}".
    /// </summary>
    public static class ConstsStringExpression
    {
        public const string Prefix = "{{";
        public const string Postfix = "}}";
    }
}
