namespace zenririx.SPApps.Common.ServerExpressions
{
    /// <summary>
    /// Markers of a field placeholder inside expression code ("[[Title]]"), of a context placeholder ("[[@Item.Id]]") and of a nested expression.
    /// </summary>
    public static class PlaceHolderConsts
    {
        public const string PlaceHolderStart = "[[";
        public const string PlaceHolderEnd = "]]";
        public const string DynamicPlaceholderPrefix = "@";
        public const string ExpressionPlaceHolderStart = "{{=";
    }
}
