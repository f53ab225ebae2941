using System;
using System.Linq;
using System.Reflection;

namespace zenririx.SPNotifications.WebJob.QueueMessages.Providers
{
    /// <summary>
    /// This class is used to provide an implementation of IMessageProvider object
    /// </summary>
    public class MessageProvidersFactory<T>
    {
        /// <summary>
        /// Gets an implementation of the message provider by calling the constructor on the class type XXXMessageProvider of the XXX Configuration result
        /// </summary>
        public IMessageProvider GetProvider(T configuration)
        {
            Type baseType = typeof(GenericMessageProvider<>);
            // Finds only concrete classes deriving directly from GenericMessageProvider<>; a
            // provider with an intermediate base class is not found.
            var messageProviderTypes = Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => t.BaseType != null
                            && t.BaseType.IsGenericType
                            && !t.IsAbstract
                            && t.BaseType.GetGenericTypeDefinition() == baseType).ToList();

            // Runtime type names may carry a suffix after an underscore; only the part before the
            // first '_' is compared, so "CalculatedExpression_ABC" matches CalculatedExpression.
            string typeName = configuration.GetType().Name.Split('_')[0];
            // Matching is by simple type name only, so two configuration types with the same name
            // in different namespaces resolve to the first provider found.
            var messageProviderType =
                messageProviderTypes.FirstOrDefault(t => t.BaseType.GenericTypeArguments.Any(x => x.Name == typeName));
            if (messageProviderType != null)
            {
                return (IMessageProvider)Activator.CreateInstance(messageProviderType, configuration);
            }
            // Callers get null, not an exception, when no provider matches the configuration type.
            return null;
        }
    }
}
