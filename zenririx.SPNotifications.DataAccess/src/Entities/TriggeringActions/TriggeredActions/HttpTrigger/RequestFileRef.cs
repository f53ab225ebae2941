/*
 * Reference to one request file by name and size, the size stored as a long.
 */
namespace zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.HttpTrigger
{
    public class RequestFileRef
    {
        public string Name { get; set; }
        public long Size { get; set; }
    }
}
