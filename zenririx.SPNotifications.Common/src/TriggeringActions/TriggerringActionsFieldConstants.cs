/*
 * SharePoint internal field names used to read an item's UI version number, version label and
 * moderation status.
 */
namespace zenririx.SPNotifications.Common.TriggeringActions
{
    public class TriggerringActionsFieldConstants
    {
        public static string FIELD_UIVersionNumber = "_UIVersionNumber";
        public static string FIELD_UIVersionLabel = "_UIVersionLabel";
        public static string FIELD_ModerationStatus = "_ModerationStatus";
        public TriggerringActionsFieldConstants()
        {
        }
    }
}
