/*
 * Enumerates three target kinds numbered 0 to 2, each paired through StringValue with an
 * upper-case text.
 */
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Common
{
    public enum TargetType
    {
        [StringValue("NONE")]
        NONE = 0,
        [StringValue("SAVE_TO_LIBRARY")]
        TARGET_TYPE_SAVE_TO_LIBRARY,
        [StringValue("STORE_BASE64")]
        TARGET_TYPE_STORE_BASE64
    }
}
