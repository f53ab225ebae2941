/*
 * Names where content comes from, each tagged with a StringValue text.
 */
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Common
{
    public enum SourceType
    {
        [StringValue("NONE")]
        NONE = 0,

        /// <summary>
        /// The tag texts are FILEPATH, BASE64 and CONTENT, not the member names.
        /// </summary>
        [StringValue("FILEPATH")]
        STORE_FILE_PATH = 1,

        [StringValue("BASE64")]
        STORE_BASE64 = 2,

        [StringValue("CONTENT")]
        STORE_CONTENTENT = 3
    }
}
