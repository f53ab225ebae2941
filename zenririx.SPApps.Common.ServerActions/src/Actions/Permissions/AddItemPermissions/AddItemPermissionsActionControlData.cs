namespace zenririx.SPApps.Common.ServerActions.Actions.Permissions.AddItemPermissions
{
    /// <summary>
    /// Names under which the add-permissions action reads its evaluated settings (the JSON names of
    /// <see cref="AddItemPermissionsActionData"/>).
    /// </summary>
    public static class AddItemPermissionsActionControlData
    {
        public const string ListItemID = "ListItemId";
        public const string PermissionLevel = "PermissionLevel";
        public const string UserOrGroup = "UserOrGroup";
    }
}
