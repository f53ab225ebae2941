/*
 * Provides guard extensions that throw ArgumentNullException, turning a null argument name into an
 * empty one. Structs bind to the ValueType overload, which rejects the type's default value, so 0,
 * false or Guid.Empty fail just like a null reference.
 */
using System;

namespace zenririx.SPApps.Common.ServerUtilities.Extensions
{
    /// <summary>
    /// Extension methods to parameters to methods for common pre-conditions
    /// </summary>
    public static class ArgumentGuardExtensions
    {
        /// <summary>
        /// Check if a reference type that is passed an argument is not null
        /// </summary>
        public static void ArgumentNotNull(this object value, string argumentName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(argumentName == null ? string.Empty : argumentName);
            }
        }

        /// <summary>
        /// Check if a Value type does not hold its default value
        /// </summary>
        public static void ArgumentNotNull(this ValueType value, string argumentName)
        {
            if (value.Equals(GetZeroValue(value.GetType())))
            {
                throw new ArgumentNullException(argumentName == null ? string.Empty : argumentName);
            }
        }

        private static object GetZeroValue(Type t)
        {
            // Activator.CreateInstance gives a value type's zero default, for example 0 for int,
            // which Equals then compares with the boxed argument.
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }
    }
}
