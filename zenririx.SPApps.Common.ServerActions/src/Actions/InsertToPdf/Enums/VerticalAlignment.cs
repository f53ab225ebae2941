/*
 * Defines top, middle and bottom alignment, numbered 0 to 2, each tagged with an upper-case
 * StringValue text.
 */
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.Enums
{
    public enum VerticalAlignment
    {
        [StringValue("TOP")]
        Top = 0,
        [StringValue("MIDDLE")]
        Middle = 1,
        [StringValue("BOTTOM")]
        Bottom = 2,
    }
}
