using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace zenririx.Common.Queue.Factories
{
    /// <summary>
    /// Binds the type names of a queue message's body only to the program's own types (assemblies named zenririx...)
    /// and to the system values and generic collections they hold; any other type name is refused.
    /// </summary>
    public class QueueMessageTypesBinder : DefaultSerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            var type = base.BindToType(assemblyName, typeName);
            if (!IsQueueMessageType(type))
                throw new JsonSerializationException($"Type '{typeName}, {assemblyName}' is not allowed in a queue message.");
            return type;
        }

        private static bool IsQueueMessageType(Type type)
        {
            if (type.IsArray)
                return IsQueueMessageType(type.GetElementType());
            if (type.IsGenericType && !type.GetGenericArguments().All(IsQueueMessageType))
                return false;
            return type.Assembly.GetName().Name.StartsWith("zenririx", StringComparison.Ordinal)
                || type == typeof(object) || type == typeof(string)
                || (type.Namespace == "System" && type.IsValueType)
                || type.Namespace == "System.Collections.Generic";
        }
    }
}
