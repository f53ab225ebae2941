/*
 * Carries a title and description as plain strings, with no validation.
 */
namespace zenririx.SPNotifications.API.Models.ConnectorTrust
{
    public class CloseWindowModel
    {
        public string Title { get; set; }
 
        public string Description { get; set; }
    }
}
