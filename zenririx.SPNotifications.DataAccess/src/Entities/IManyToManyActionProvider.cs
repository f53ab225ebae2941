/*
 * Exposes a row Id plus an ActionId key and its Action navigation.
 */
namespace zenririx.SPNotifications.DataAccess.Entities
{
    public interface IManyToManyActionProvider
    {
        int Id { get; set; }
        int ActionId { get; set; }
        Action Action { get; set; }
    }
}
