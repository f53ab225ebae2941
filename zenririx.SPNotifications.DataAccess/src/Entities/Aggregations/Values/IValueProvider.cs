/*
 * Contract for anything that exposes a single readable and writable Value of type T.
 */
namespace zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values
{
    public interface IValueProvider<T>
    {
        T Value { get; set; }
    }
}
