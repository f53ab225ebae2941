/*
 * Creates a notification handler for a triggering action type. It scans this assembly for concrete
 * NotificationHandler<TriggeringActionBase> subclasses and creates the first whose
 * TriggeringActionType attribute lists the type; for example, ScheduledActionHandler answers
 * Scheduled.
 */
using System;
using System.Linq;
using System.Reflection;
using zenririx.Common.ServiceData.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;

internal sealed class TriggeringActionFactory : TypedFactoryBase<TriggeringActionType, TriggeringActionBase>
{
    public override NotificationHandler<TriggeringActionBase> CreateHandler(TriggeringActionType type)
    {
        Type targetType = typeof(NotificationHandler<TriggeringActionBase>);
        foreach (Type handlerType in Enumerable.Where<Type>(Assembly.GetExecutingAssembly().GetTypes(), (Type s) => targetType.IsAssignableFrom(s) && !s.IsAbstract && !s.IsInterface))
        {
            // Only attributes declared on the class itself count. When several classes match, the
            // GetTypes order decides which is created.
            if (Enumerable.Any(Enumerable.OfType<TriggeringActionTypeAttribute>(handlerType.GetCustomAttributes(typeof(TriggeringActionTypeAttribute), false)), (TriggeringActionTypeAttribute s) => Enumerable.Any(s.TriggeringActionTypes, (TriggeringActionType a) => a == type)))
            {
                return (NotificationHandler<TriggeringActionBase>)Activator.CreateInstance(handlerType);
            }
        }

        // Returns null when no handler claims the type.
        return null;
    }
}
