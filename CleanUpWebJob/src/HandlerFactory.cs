/*
 * Picks and instantiates a change-log writer for an entity and an action. Among concrete direct
 * subclasses of SharePointSessionBase<>, it takes the first whose ActionTypesAttribute lists the
 * action and whose generic argument name matches the entity's type name, and passes the entity to
 * its constructor.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using System.Linq;
using System.Reflection;

sealed class HandlerFactory<T>
{
    public IChangeLogWriter CreateHandler(T typeEntity, ActionType action)
    {
        var operations = Assembly.GetExecutingAssembly().GetTypes()
            .Where(s => s.BaseType != null
                    && s.BaseType.IsGenericType
                    && !(s.IsAbstract)
                    && s.BaseType.GetGenericTypeDefinition() == typeof(SharePointSessionBase<>))
            .ToList();
        // Only the part before the first underscore counts, so a type named Foo_Bar matches a
        // generic argument named Foo; a name without an underscore is used whole.
        var nameTable = typeEntity.GetType().Name.Split('_')[0];

        var operation = operations.FirstOrDefault(s => s.GetCustomAttributes(typeof(ActionTypesAttribute), false)
                    .OfType<ActionTypesAttribute>()
                    .Any(a => a.ActionTypes.Any(t => t == action))
                && s.BaseType.GenericTypeArguments.Any(n => n.Name == nameTable));

        return operation == null ? null : (IChangeLogWriter)System.Activator.CreateInstance(operation, typeEntity);
    }
}
