/*
 * Holds the title and description text shown for a close-window view.
 */
namespace zenririx.SPNotifications.API.Models.ConnectorTrust
{
    public class CloseWindowModel
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
