/*
 * Plain list field value; all of its columns come from BaseListValue.
 */
namespace zenririx.SPNotifications.DataAccess.Entities
{
    public class ListValue : BaseListValue
    {
    }
}
