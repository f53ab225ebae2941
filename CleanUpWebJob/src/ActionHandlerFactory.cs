/*
 * Builds a notification handler for an action type. It scans this assembly for concrete
 * NotificationHandler<T> subclasses and creates the first one whose ActionTypes attribute lists
 * the requested type.
 */
using System;
using System.Reflection;
using System.Linq;
using zenririx.SPNotifications.DataAccess.Entities;

internal sealed class ActionHandlerFactory<T> : TypedFactoryBase<ActionType, T>
{
    public override NotificationHandler<T> CreateHandler(ActionType type)
    {
        Type targetType = typeof(NotificationHandler<T>);
        foreach (Type handlerType in Enumerable.Where<Type>(Assembly.GetExecutingAssembly().GetTypes(), (Type s) => targetType.IsAssignableFrom(s) && !s.IsAbstract && !s.IsInterface))
        {
            // Only attributes declared on the class itself count. When several classes match, the
            // GetTypes order decides which is created.
            if (Enumerable.Any(Enumerable.OfType<ActionTypesAttribute>(handlerType.GetCustomAttributes(typeof(ActionTypesAttribute), false)), (ActionTypesAttribute s) => Enumerable.Any(s.ActionTypes, (ActionType a) => a == type)))
            {
                return (NotificationHandler<T>)Activator.CreateInstance(handlerType);
            }
        }

        // Returns null when no class claims the type.
        return null;
    }
}
