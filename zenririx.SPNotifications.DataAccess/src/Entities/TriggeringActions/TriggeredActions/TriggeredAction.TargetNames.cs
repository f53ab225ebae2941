using System.ComponentModel.DataAnnotations.Schema;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;

namespace zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions
{
    /// <summary>
    /// Names part 004's RunTriggeredAction reads a triggered action under (not stored: computed from the
    /// entity's own columns).
    /// </summary>
    public partial class TriggeredAction
    {
        /// <summary>
        /// The web of the target list: the action's WebUrl.
        /// </summary>
        [NotMapped]
        public string TargetWebUrl => WebUrl;

        /// <summary>
        /// Whether the run must also read the list's folders (the change log manager's shouldProcessFolders):
        /// true when the action triggers on folders.
        /// </summary>
        [NotMapped]
        public bool? UpdateDateRequested => (Trigger & TriggerType.FolderAdded) == TriggerType.FolderAdded;
    }
}
