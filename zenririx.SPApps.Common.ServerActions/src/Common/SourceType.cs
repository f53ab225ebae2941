/*
 * Enumerates source kinds numbered 0 to 3, whose StringValue texts, such as FILEPATH and BASE64,
 * differ from the member names.
 */
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Common
{   
    public enum SourceType
    {
        [StringValue("NONE")]
        NONE = 0,
        [StringValue("FILEPATH")]
        STORE_FILE_PATH,
        [StringValue("BASE64")]
        STORE_BASE64,
        [StringValue("CONTENT")]
        STORE_CONTENTENT

    }
}
