/*
 * Carries what changed between two versions of a list item for a trigger: the target version and
 * its label, optional source and last-processed versions, the moderation status before and after
 * with a changed flag, and the stored version value to update.
 */
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.Common.TriggeringActions
{
    public class ItemVersionChanges
    {
	    public int ToVersion { get; set; }
        public string ToVersionLabel { get; set; }
        public int? FromVersion { get; set; }
        public int? PreviousProcessedVersion { get; set; }
        public ModerationStatus ModerationStatus { get; set; }
        public ModerationStatus PreviousModerationStatus { get; set; }
        public bool ModerationStatusChanged { get; set; }
        public TriggerType Trigger { get; set; }
        public ListItemVersionValue ItemVersionDBValueToUpdate { get; set; }    
    }
}
