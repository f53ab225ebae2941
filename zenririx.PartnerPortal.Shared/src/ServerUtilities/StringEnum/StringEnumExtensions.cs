using System;

namespace zenririx.PartnerPortal.Shared.ServerUtilities.StringEnum
{
    /// <summary>
    /// Lets an enum value give its StringValue text directly: value.GetStringValue().
    /// </summary>
    public static class StringEnumExtensions
    {
        public static string GetStringValue(this Enum value)
        {
            return StringEnum.GetStringValue(value);
        }
    }
}
