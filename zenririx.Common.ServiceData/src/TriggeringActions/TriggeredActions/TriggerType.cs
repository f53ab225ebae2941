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

        // Other names the code uses for the flags above (one value, several names). A triggered
        // action without an automatic trigger runs manually. Part 004 reads a new folder as
        // Moderated and part 007 as FileSaved (both handled as a creation, beside Created /
        // FileSavedNewFile, the new item); Edited is the update.
        Manual = None,
        Created = ItemAdded,
        ItemCreated = ItemAdded,
        OnItemAdded = ItemAdded,
        Modified = ItemUpdated,
        Edited = ItemUpdated,
        OnItemUpdated = ItemUpdated,
        ItemCreatedAndUpdated = ItemAdded | ItemUpdated,
        FolderCreated = FolderAdded,
        Moderated = FolderAdded,
        FileSaved = FolderAdded,
        FileSavedNewFile = ItemAdded,
        WebRequest = HttpTrigger,
        HTTPRequest = HttpTrigger,
        HttpRequest = HttpTrigger,
        HttpTriggerAfterEvent = HttpTrigger,
        TriggeringAction = HttpTrigger,
        HttpTrigger = 8
    }
}
