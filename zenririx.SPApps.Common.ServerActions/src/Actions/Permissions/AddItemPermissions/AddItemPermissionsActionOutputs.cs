/*
 * Holds the action's result: the item ID, the role definition's ID and name, and the recipients'
 * emails and group names.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.Permissions.AddItemPermissions
{
    public class AddItemPermissionsActionOutputs
    {
        #region Properties
        public int ItemID { get; set; }
        public int PermissionID { get; set; }
        public string PermissionName { get; set; }
        public string[] UserEmails { get; set; }
        public string[] GroupNames { get; set; }
        #endregion
    }
}
