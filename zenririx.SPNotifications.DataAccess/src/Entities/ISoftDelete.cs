/*
 * Single IsDeleted flag, implemented here by HttpTriggerAction.
 */
namespace zenririx.SPNotifications.DataAccess.Entities
{
    public interface ISoftDelete
    {
        bool IsDeleted { get; set; }
    }
}
