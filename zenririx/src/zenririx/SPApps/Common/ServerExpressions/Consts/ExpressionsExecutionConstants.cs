namespace zenririx.SPApps.Common.ServerExpressions
{
    /// <summary>
    /// Keys of the data an expression evaluation shares: the execution context data in ExpressionDataSource.SharedData ("contextData", as LoopExpressionValuesManager fills it) and the item id field.
    /// </summary>
    public static class ExpressionsExecutionConstants
    {
        public const string CONTEXT_DATA_KEY = "contextData";
        public const string ID = "ID";
    }
}
