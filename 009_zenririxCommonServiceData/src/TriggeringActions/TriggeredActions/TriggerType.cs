using System;

namespace zenririx.Common.ServiceData.TriggeringActions.TriggeredActions
{
    /// <summary>
    /// Flags: values are distinct bits, so combinations such as ItemAdded | ItemUpdated = 3 are
    /// valid.
    /// </summary>
    [Flags]
    public enum TriggerType
    {
        None = 0,
        ItemAdded = 1,
        ItemUpdated = 2,
        FolderAdded = 4,
        HttpTrigger = 8
    }
}
