/*
 * Static string checks and a helper that trims a string to fit a UTF-8 byte limit.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using zenririx.SPApps.Common.ServerActions.Common;
using zenririx.SPApps.Common.ServerAPI;
using zenririx.SPApps.Common.ServerAPI.CSOM;
using zenririx.SPApps.Common.ServerAPI.DataModels;
using zenririx.SPApps.Common.ServerUtilities.SystemExtenders;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace zenririx.SPApps.Common.ServerActions
{
    static class CommonUtility
    {
        public static bool IsGuid(string guid)
        {
            Guid parsedGuid;
            // A null or badly formed value gives false; Guid.TryParse accepts several layouts,
            // with or without braces and hyphens.
            return Guid.TryParse(guid, out parsedGuid);
        }

        public static bool IsEmail(string email)
        {
            try
            {
                new System.Net.Mail.MailAddress(email);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string CutStringToFitInBytes(string originalString, int maxBytes)
        {
            if (originalString == null || maxBytes == 0)
                return string.Empty;
            
            // A UTF-8 character takes at least one byte, so the string can hold at most maxBytes
            // characters; this cut limits how many characters the loop below has to remove.
            string cutString = originalString.Substring(0, Math.Min(originalString.Length, maxBytes));

            // Drops one character at a time until the UTF-8 size fits; "héllo" with maxBytes 3
            // first becomes "hél" (4 bytes) and then "hé" (3 bytes).
            while (System.Text.Encoding.UTF8.GetByteCount(cutString) > maxBytes)
                cutString = cutString.Substring(0, cutString.Length - 1);

            return cutString;
        }
    }
}
