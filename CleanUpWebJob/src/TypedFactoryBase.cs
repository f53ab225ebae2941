/// <summary>
/// Factory contract mapping a key to a notification handler for T.
/// </summary>
internal abstract class TypedFactoryBase<TKey, T>
{
    public abstract NotificationHandler<T> CreateHandler(TKey key);
}
