using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;

namespace zenririx.SPApps.Common.ServerActions.Actions.Permissions.ResetItemPermissions
{
    /// <summary>
    /// Defines the outputs for a ResetItemPermissionsAction
    /// </summary>
    public class ResetItemPermissionsActionOutputs
    {
        /// <summary>
        /// An instance constructor for a ResetItemPermissionsActionOutputs class
        /// </summary>
        public ResetItemPermissionsActionOutputs()
        {
        }

        /// <summary>
        /// Properly outputted item ID
        /// </summary>
        public int ItemID { get; set; }
    }
}
