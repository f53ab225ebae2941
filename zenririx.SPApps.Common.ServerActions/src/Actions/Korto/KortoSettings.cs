/*
 * Builds Korto endpoint URLs by joining the tenant URL with a fixed relative path through
 * UrlUtility.CombineUrl. No request is made here.
 */
using zenririx.SPApps.Common.ServerAPI.Utilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto
{
    public static class KortoSettings
    {

        public static string GetRecordAPI(string kortoTenantUtl)
        {
            return UrlUtility.CombineUrl(kortoTenantUtl, "api/records");
        }

        public static string GetTagAPI(string kortoTenantUtl)
        {
            return UrlUtility.CombineUrl(kortoTenantUtl, "api/tags");
        }

        /// <summary>
        /// The tag-value path sits under the records path, so it depends on the same tenant base
        /// URL.
        /// </summary>
        public static string GetRecordTagValueAPI(string kortoTenantUtl)
        {
            return UrlUtility.CombineUrl(kortoTenantUtl, "api/records/tagvalue");
        }
    }
}
