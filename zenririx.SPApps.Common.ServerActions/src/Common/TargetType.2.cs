/*
 * Names where output goes, each tagged with a StringValue text.
 */
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Common
{
    public enum TargetType
    {
        [StringValue("NONE")]
        NONE = 0,

        /// <summary>
        /// The tag text for SAVE_TO_LIBRARY matches its member name minus the prefix.
        /// </summary>
        [StringValue("SAVE_TO_LIBRARY")]
        TARGET_TYPE_SAVE_TO_LIBRARY = 1,

        [StringValue("STORE_BASE64")]
        TARGET_TYPE_STORE_BASE64 = 2
    }
}
