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
        /// <summary>
        /// The item's approval status changed (content approval).
        /// </summary>
        Moderated = 16,
        /// <summary>
        /// The file of an existing document was saved again.
        /// </summary>
        FileSaved = 32,
        /// <summary>
        /// A new document's file was saved for the first time.
        /// </summary>
        FileSavedNewFile = 64,

        // Other names the code uses for the flags above (one value, several names). A triggered
        // action without an automatic trigger runs manually.
        Manual = None,
        Created = ItemAdded,
        ItemCreated = ItemAdded,
        OnItemAdded = ItemAdded,
        Modified = ItemUpdated,
        Edited = ItemUpdated,
        OnItemUpdated = ItemUpdated,
        ItemCreatedAndUpdated = ItemAdded | ItemUpdated,
        FolderCreated = FolderAdded,
        WebRequest = HttpTrigger,
        HTTPRequest = HttpTrigger,
        HttpRequest = HttpTrigger,
        HttpTriggerAfterEvent = HttpTrigger,
        TriggeringAction = HttpTrigger,
        HttpTrigger = 8
    }
}
