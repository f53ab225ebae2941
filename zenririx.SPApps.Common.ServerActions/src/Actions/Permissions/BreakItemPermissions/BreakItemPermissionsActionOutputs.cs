/*
 * Result recorded for each processed item: its integer item id.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.Permissions.BreakItemPermissions
{
    public class BreakItemPermissionsActionOutputs
    {
        public int ItemID { get; set; }
    }
}
