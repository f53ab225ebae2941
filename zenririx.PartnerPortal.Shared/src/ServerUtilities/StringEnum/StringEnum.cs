using System;
using System.Collections;
using System.Reflection;

namespace zenririx.PartnerPortal.Shared.ServerUtilities.StringEnum
{
    public class StringEnum
    {
        #region Static Methods

        /// <summary>
        /// Returns null when the enum member has no StringValueAttribute; that miss is not cached,
        /// so reflection runs again on every call for such members.
        /// </summary>
        public static string GetStringValue(Enum value)
        {
            string output = null;
            Type type = value.GetType();

            // A Hashtable allows only one concurrent writer, so reads and writes of the shared
            // cache both take the lock.
            lock (_lock)
            {
                if (_stringValues[value] is StringValueAttribute attribute)
                {
                    output = attribute.Value;
                }
                else
                {
                    // The GetField lookup by ToString() only succeeds for a defined single member.
                    // A combined flags value or an undefined number gives null here, and the next
                    // line would throw.
                    FieldInfo fi = type.GetField(value.ToString());
                    if (fi.GetCustomAttributes(typeof(StringValueAttribute), false) is StringValueAttribute[] attrs)
                        if (attrs.Length > 0)
                        {
                            _stringValues[value] = attrs[0];
                            output = attrs[0].Value;
                        }
                }
            }

            return output ;
        }

        #endregion
        #region Parse Methods

        /// <summary>
        /// Parses the supplied enum and string value to find an associated enum value (case sensitive).
        /// </summary>
        /// <typeparam name="TEnum">Type of Enum</typeparam>
        /// <param name="stringValue">String Value</param>
        /// <param name="defaultValue">Default value for type</param>
        /// <returns>String Value associated with enum.</returns>
        public static TEnum Parse<TEnum>(string stringValue, TEnum defaultValue) where TEnum: struct
        {
            // This is case-insensitive, despite what the summary says. When nothing matches, the
            // default value is returned, so .Value never sees null.
            return Parse<TEnum>(stringValue, true, defaultValue).Value;
        }

        /// <summary>
        /// Parses the supplied enum and string value to find an associated enum value.
        /// </summary>
        /// <typeparam name="TEnum">Type of Enum</typeparam>
        /// <param name="stringValue">String Value</param>
        /// <returns>Enum value associated with StringValue, or null if not found.</returns>
        public static TEnum? Parse<TEnum>(string stringValue) where TEnum : struct
        {
            return Parse<TEnum>(stringValue, false, default(TEnum));
        }

        /// <summary>
        /// Parses the supplied enum and string value to find an associated enum value.
        /// </summary>
        /// <typeparam name="TEnum">Type of Enum</typeparam>
        /// <param name="stringValue">String Value</param>
        /// <param name="ignoreCase">Denotes whether to conduct a case-insensitive match on the supplied string value</param>
        /// <param name="defaultValue">Default value for type</param>
        /// <returns>Enum value associated with StringValue, or null if not found.</returns>
        public static TEnum? Parse<TEnum>(string stringValue, bool ignoreCase, TEnum? defaultValue) where TEnum : struct
        {
            TEnum? output = defaultValue;
            string enumStringValue = null;

            // The struct constraint alone still accepts any value type, so the enum check has to
            // happen at run time.
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException($"Supplied type must be an Enum.  Type was {typeof(TEnum)}");
            }

            // GetFields() also returns the public static members of the enum only, so the value__
            // instance field is never reached.
            foreach (var field in typeof(TEnum).GetFields())
            {
                if (field.GetCustomAttributes(typeof(StringValueAttribute), false) is StringValueAttribute[]
                    attrs)
                    if (attrs.Length > 0)
                    {
                        // enumStringValue is not reset between fields, so a field without the
                        // attribute is compared against the string left by the previous field.
                        enumStringValue = attrs[0].Value;
                    }
                //  Check for equality then select actual enum value
                if (string.Compare(enumStringValue, stringValue, ignoreCase) == 0 && Enum.TryParse(field.Name, out TEnum result))
                {
                    output = result;
                    break;
                }
            }

            return output;
        }


        #endregion

        #region Fields

        private static Hashtable _stringValues = new Hashtable();
        private static object _lock = new object();

        #endregion
    }
}
