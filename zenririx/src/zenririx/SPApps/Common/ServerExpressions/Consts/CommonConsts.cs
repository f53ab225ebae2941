namespace zenririx.SPApps.Common.ServerExpressions
{
    /// <summary>
    /// Constants of script evaluation: the prefix of the engine variable names placeholders are bound to, the separator of array values, the wrapper that runs a script block as a function, and the comment line that names a script to load first.
    /// </summary>
    public static class CommonConsts
    {
        public const string NormalizePreffix = "_ph";
        public const string ArrayItemSeparator = ";";
        public const string CodeGetLoopNoEval = "(function(){0})()";
        public const string LoopExpressionLoadSection = "//";
    }
}
