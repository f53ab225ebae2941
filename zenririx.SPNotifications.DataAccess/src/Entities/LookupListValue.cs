/*
 * List value that also stores an optional parent id and a folder flag.
 */
namespace zenririx.SPNotifications.DataAccess.Entities
{
    public class LookupListValue: BaseListValue
    {
        public int? ParentId { get; set; }

        public bool IsFolder { get; set; }
    }
}
