/*
 * Lists file retention policies; the first three carry their strings through StringValue, while
 * None has no string and is fixed at 10.
 */
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.Autodesk.UploadFileToAutodesk
{
    public enum AutodeskFileRetentionPolicy
    {
        [StringValue("Transient")]
        Transient,
        [StringValue("Temporary")]
        Temporary,
        [StringValue("Persistent")]
        Persistent,
        None = 10
    }
}
