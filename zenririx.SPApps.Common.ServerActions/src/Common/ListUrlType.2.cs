/*
 * Names the ways a list URL is resolved, each tagged with a StringValue text.
 */
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Common
{
    public enum ListUrlType
    {
        [StringValue("NONE")]
        NONE = 0,

        /// <summary>
        /// The tag texts differ from the member names, so text lookups need ONANYSITE and
        /// CURRENTSITE.
        /// </summary>
        [StringValue("ONANYSITE")]
        ANY_SITE_URL_TYPE = 1,

        [StringValue("CURRENTSITE")]
        CURRENT_SITE_URL_TYPE = 2,

        [StringValue("DYNAMIC")]
        DYNAMIC = 3
    }
}
