/*
 * Count results add no column, only the keys inherited from BaseValue.
 */
namespace zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values
{
    public class CountValue: BaseValue
    {
    }
}
