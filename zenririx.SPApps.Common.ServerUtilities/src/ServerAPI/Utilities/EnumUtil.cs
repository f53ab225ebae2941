using System;

namespace zenririx.SPApps.Common.ServerAPI.Utilities
{
    public static class EnumUtil
    {
        /// <summary>
        /// The member of T named by value (case ignored) or given by its number; throws
        /// ArgumentException for any other text.
        /// </summary>
        public static T ParseEnum<T>(string value) where T : struct
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
