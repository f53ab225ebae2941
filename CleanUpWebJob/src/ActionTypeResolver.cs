/*
 * Uses reflection over the running assembly to find a concrete class whose direct base is
 * ConfigurationAccessorBase<> and whose ActionTypesAttribute lists the requested action, then
 * creates a new instance of it.
 */
using System;
using System.Linq;
using System.Reflection;
using zenririx.SPNotifications.DataAccess.Entities;

sealed class ActionTypeResolver<T> : ActionHandlerFactoryBase<ActionType, T>
{
    public override ConfigurationAccessorBase<T> GetHandler(ActionType actionType)
    {
        var accessorTypes = Assembly.GetExecutingAssembly().GetTypes()
            .Where(s => s.BaseType != null
                    && s.BaseType.IsGenericType
                    && !s.IsAbstract
                    && !s.IsInterface
                    && s.BaseType.GetGenericTypeDefinition() == typeof(ConfigurationAccessorBase<>))
            .ToList();

        // The first match in GetTypes order wins. It needs a public parameterless constructor and
        // must derive from ConfigurationAccessorBase<T> for the cast to succeed; no match gives
        // null.
        foreach (var accessorType in accessorTypes)
        {
            if (accessorType.GetCustomAttributes(typeof(ActionTypesAttribute), false)
                .OfType<ActionTypesAttribute>()
                .Any(a => a.ActionTypes.Any(t => t == actionType)))
            {
                return (ConfigurationAccessorBase<T>)Activator.CreateInstance(accessorType);
            }
        }

        return null;
    }
}
