/*
 * Value-row contract made of an item id, a change-log id and a delete-mark flag.
 */
namespace zenririx.SPNotifications.DataAccess.Entities
{
    public interface IValue
    {
        int ItemId { get; set; }
        int ChangeLogId { get; set; }
        bool MarkedForDelete { get; set; }
    }
}
