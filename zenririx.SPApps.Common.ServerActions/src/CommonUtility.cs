using zenririx.SPApps.Common.ServerAPI;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using System;
using System.Net.Mail;
using System.Text;

namespace zenririx.SPApps.Common.ServerActions
{
    internal static class CommonUtility
    {
        public static bool IsGuid(string guid)
        {
            Guid id;
            return Guid.TryParse(guid, out id);
        }

        public static bool IsEmail(string email)
        {
            try
            {
                new MailAddress(email);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Cut a given string to a lesser length so it will fit in a output with a given number of bytes
        /// </summary>
        /// <param name="originalString">The string to be cut</param>
        /// <param name="maxBytes">The number of bytes to cut the string to</param>
        /// <returns>A new string with a length smaller than the original one that will fit in "maxBytes" number of bytes</returns>
        public static string CutStringToFitInBytes(string originalString, int maxBytes)
        {
            // A negative maxBytes is not handled here and makes Substring throw.
            if (originalString == null || maxBytes == 0)
            {
                return string.Empty;
            }

            // Each char takes at least one UTF-8 byte, so capping the length first is a safe
            // start. Trailing chars are then dropped until the string fits. Example: "héllo" with
            // 5 gives "héll".
            string res = originalString.Substring(0, Math.Min(originalString.Length, maxBytes));

            while (Encoding.UTF8.GetByteCount(res) > maxBytes)
            {
                res = res.Substring(0, res.Length - 1);
            }

            return res;
        }
    }
}
