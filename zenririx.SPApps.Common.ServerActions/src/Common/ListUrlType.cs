/*
 * Enumerates list URL modes with StringValue texts, where NONE is 0 and later members count up, so
 * DYNAMIC is 3.
 */
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Common
{
    public enum ListUrlType { 
        [StringValue("NONE")]
        NONE = 0, 
        /// <summary>
        /// This StringValue text differs from the member name.
        /// </summary>
        [StringValue("ONANYSITE")]
        ANY_SITE_URL_TYPE, 
        [StringValue("CURRENTSITE")]
        CURRENT_SITE_URL_TYPE,
        [StringValue("DYNAMIC")]
        DYNAMIC
    }
}
