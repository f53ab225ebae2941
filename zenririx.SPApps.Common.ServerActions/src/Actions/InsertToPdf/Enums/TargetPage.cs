/*
 * Lists the page choices FIRST, LAST, ALL and CUSTOM, numbered 0 to 3, each tagged with a
 * StringValue text.
 */
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.Enums
{
    public enum TargetPage
    {
        [StringValue("FIRST")]
        First = 0,
        [StringValue("LAST")]
        Last = 1,
        [StringValue("ALL")]
        All = 2,
        [StringValue("CUSTOM")]
        Custom = 3
    }
}
