namespace zenririx.SPApps.Common.ServerExpressions
{
    // Written from the callers (002's GetItemsAction, GetUserSPGroupsAction): the names under which those
    // actions read an evaluated setting, i.e. the JSON names of the settings (GetItemsActionData.CAMLQuery,
    // GetUserSPGroupsActionData.User).
    public partial class ExpressionModel
    {
        public const string APP_CAMLQueryExpression = "CAMLQuery";
        public const string APP_UserExpression = "User";
    }
}
