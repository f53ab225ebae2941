/*
 * Decodes values read from a database. DecodeValueFromDB passes non-empty text to
 * DecodeConnectionString, which replaces each fixed numeric token with its mapped text in turn.
 * Null or empty input is returned unchanged.
 */
using zenririx.CSOM.Normalizers.FieldValues;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace zenririx.CSOM.Normalizers.FieldValueProviders
{
    public class DataConnectorValueProvider
    {
        /// <summary>
        /// Values stored in DB should be encoded, as there are problems with { } and "
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string DecodeValueFromDB(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return DecodeConnectionString(value);
            }
            return value;
        }

        private static string DecodeConnectionString(string s)
        {
            var replaceItems = new Dictionary<string, string>();
            replaceItems.Add(@"-1946428598", @"""");
            replaceItems.Add(@"-1560510986", @"""");

            replaceItems.Add(@"-1946429191", @"{");
            replaceItems.Add(@"-1946428558", @"}");

            replaceItems.Add(@"-1946428659", @"CAMLFilterMod:");

            foreach (var item in replaceItems)
            {
                // Keys are used as regular expression patterns. Because they contain only a minus
                // sign and digits, they match literally, and every occurrence is replaced.
                s = Regex.Replace(s, item.Key, item.Value);
            }
            return s;
        }
    }
}
