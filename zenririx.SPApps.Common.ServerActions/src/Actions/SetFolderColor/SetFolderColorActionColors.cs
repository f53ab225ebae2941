using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.SetFolderColor
{
    /// <summary>
    /// The folder colours of a SharePoint library; the number is the one written into the folder's
    /// "shared-color-&lt;n&gt;" value. Null stands for a colour the expression did not name. The expression names a colour by its name
    /// (any case), which StringEnum.Parse matches through the StringValue attributes.
    /// </summary>
    public enum SetFolderColorActionColors
    {
        [StringValue("Null")]
        Null = -1,
        [StringValue("Yellow")]
        Yellow = 0,
        [StringValue("DarkRed")]
        DarkRed = 1,
        [StringValue("DarkOrange")]
        DarkOrange = 2,
        [StringValue("DarkGreen")]
        DarkGreen = 3,
        [StringValue("DarkTeal")]
        DarkTeal = 4,
        [StringValue("DarkBlue")]
        DarkBlue = 5,
        [StringValue("DarkPurple")]
        DarkPurple = 6,
        [StringValue("DarkPink")]
        DarkPink = 7,
        [StringValue("Grey")]
        Grey = 8,
        [StringValue("LightRed")]
        LightRed = 9,
        [StringValue("LightOrange")]
        LightOrange = 10,
        [StringValue("LightGreen")]
        LightGreen = 11,
        [StringValue("LightTeal")]
        LightTeal = 12,
        [StringValue("LightBlue")]
        LightBlue = 13,
        [StringValue("LightPurple")]
        LightPurple = 14,
        [StringValue("LightPink")]
        LightPink = 15
    }
}
