using System;
using System.Reflection;

namespace zenririx.SPApps.Common.ServerUtilities;

/// <summary>
/// Maps enum members to and from the text of their StringValue attribute.
/// </summary>
public static class StringEnum
{
    /// <summary>
    /// The StringValue text of a defined member; null when the member has none or the value is no
    /// single defined member.
    /// </summary>
    public static string GetStringValue(Enum value)
    {
        FieldInfo field = value.GetType().GetField(value.ToString());
        return field == null ? null : FirstStringValue(field)?.Value;
    }

    /// <summary>
    /// The member whose StringValue text equals stringValue, case ignored; defaultValue when none
    /// does.
    /// </summary>
    public static TEnum Parse<TEnum>(string stringValue, TEnum defaultValue) where TEnum : struct
    {
        return Parse<TEnum>(stringValue, true, defaultValue).Value;
    }

    /// <summary>
    /// The member whose StringValue text equals stringValue exactly; null when none does.
    /// </summary>
    public static TEnum? Parse<TEnum>(string stringValue) where TEnum : struct
    {
        return Parse<TEnum>(stringValue, false, null);
    }

    public static TEnum? Parse<TEnum>(string stringValue, bool ignoreCase, TEnum? defaultValue) where TEnum : struct
    {
        if (!typeof(TEnum).IsEnum)
        {
            throw new ArgumentException($"Supplied type must be an Enum. Type was {typeof(TEnum)}");
        }
        if (stringValue == null)
        {
            return defaultValue;
        }
        foreach (FieldInfo field in typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            var attribute = FirstStringValue(field);
            if (attribute != null && string.Compare(attribute.Value, stringValue, ignoreCase) == 0)
            {
                return (TEnum)field.GetValue(null);
            }
        }
        return defaultValue;
    }

    // The attribute may be given more than once; the first one names the member.
    private static StringValueAttribute FirstStringValue(FieldInfo field)
    {
        var attributes = (StringValueAttribute[])field.GetCustomAttributes(typeof(StringValueAttribute), false);
        return attributes.Length > 0 ? attributes[0] : null;
    }
}

public static class StringEnumExtensions
{
    public static string GetStringValue(this Enum value)
    {
        return StringEnum.GetStringValue(value);
    }
}
