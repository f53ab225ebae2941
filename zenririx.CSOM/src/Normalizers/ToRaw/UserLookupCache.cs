/*
 * Caches RawUserData under string keys formatted from a SharePoint FieldUserValue's LookupId and
 * LookupValue. BuildKey makes the key, and TryGet and Set then read and write the dictionary, both
 * treating a null key as a miss.
 */
namespace zenririx.CSOM.Normalizers.ToRaw
{
    using System.Collections.Generic;
    using Microsoft.SharePoint.Client;
    using zenririx.CSOM.Normalizers.FieldValues;

    public class UserLookupCache
    {
        /// <summary>
        /// Set overwrites any existing entry for the same key.
        /// </summary>
        private readonly Dictionary<string, RawUserData> users = new Dictionary<string, RawUserData>();

        public UserLookupCache()
        {
        }

        public static string BuildKey(FieldUserValue value)
        {
            if (value != null)
            {
                return string.Format((string)e.ci(2028945475), (object)value.LookupId, (object)value.LookupValue);
            }
            return null;
        }

        public bool TryGet(string key, out RawUserData user)
        {
            user = null;
            // A null key returns false with user left null, because Dictionary throws on null
            // keys.
            if (key != null)
            {
                return this.users.TryGetValue(key, out user);
            }
            return false;
        }

        public void Set(string key, RawUserData user)
        {
            // A null key is ignored, so a null from BuildKey stores nothing.
            if (key != null)
            {
                this.users[key] = user;
            }
        }
    }
}
