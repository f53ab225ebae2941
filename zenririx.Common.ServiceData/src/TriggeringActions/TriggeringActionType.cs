/*
 * Kinds of triggering action: Scheduled is 0, Triggered is 1.
 */
namespace zenririx.Common.ServiceData.TriggeringActions
{
    public enum TriggeringActionType
    {
        Scheduled = 0,
        Triggered = 1
    }
}
