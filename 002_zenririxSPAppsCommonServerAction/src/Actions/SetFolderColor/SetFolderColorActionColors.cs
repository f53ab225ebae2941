namespace zenririx.SPApps.Common.ServerActions.Actions.SetFolderColor
{
    /// <summary>
    /// The folder colours of a SharePoint library; the number is the one written into the folder's
    /// "shared-color-&lt;n&gt;" value. Null stands for a colour the expression did not name.
    /// </summary>
    public enum SetFolderColorActionColors
    {
        Null = -1,
        Yellow = 0,
        DarkRed = 1,
        DarkOrange = 2,
        DarkGreen = 3,
        DarkTeal = 4,
        DarkBlue = 5,
        DarkPurple = 6,
        DarkPink = 7,
        Grey = 8,
        LightRed = 9,
        LightOrange = 10,
        LightGreen = 11,
        LightTeal = 12,
        LightBlue = 13,
        LightPurple = 14,
        LightPink = 15
    }
}
