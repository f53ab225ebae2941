/*
 * Builds the status probe for a configuration by reflection over the executing assembly, scanning
 * it again on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

internal sealed class ProcessorFactory<T>
{
    public IStatusProbe CreateProcessor(T configuration)
    {
        // Only concrete types whose direct base is a closed ClientContextHolderBase<> are
        // candidates, so a type that derives through another class is not found.
        Type baseType = typeof(ClientContextHolderBase<>);
        List<Type> processorTypes = Assembly.GetExecutingAssembly().GetTypes()
            .Where(t => t.BaseType != null
                && t.BaseType.IsGenericType
                && !t.IsAbstract
                && t.BaseType.GetGenericTypeDefinition() == baseType)
            .ToList();

        // The runtime type name is cut at the first underscore, so "Aggregation_X" becomes
        // "Aggregation". The first candidate whose type argument has that simple name is created
        // with the configuration as its constructor argument; if none matches, the method returns
        // null.
        string configurationTypeName = configuration.GetType().Name.Split('_')[0];
        Type implementation = processorTypes
            .FirstOrDefault(t => t.BaseType.GenericTypeArguments.Any(e => e.Name == configurationTypeName));

        if (implementation != null)
        {
            return (IStatusProbe)Activator.CreateInstance(implementation, new object[] { configuration });
        }

        return null;
    }
}
