/*
 * Options for inserting an image into a PDF: where the image comes from, its horizontal and
 * vertical alignment, and which pages it goes on, each tied to an upper-case string by
 * StringValue.
 */
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.Enums
{
    public enum ImageSource
    {
        [StringValue("BASE64")]
        Base64,
        [StringValue("LIBRARY")]
        Library
    }

    public enum HorizontalAlignment
    {
        [StringValue("LEFT")]
        Left,
        /// <summary>
        /// Both alignment enums use the string MIDDLE, so the enum type alone tells the two apart.
        /// </summary>
        [StringValue("MIDDLE")]
        Middle,
        [StringValue("RIGHT")]
        Right
    }

    public enum VerticalAlignment
    {
        [StringValue("TOP")]
        Top,
        [StringValue("MIDDLE")]
        Middle,
        [StringValue("BOTTOM")]
        Bottom
    }

    public enum TargetPage
    {
        [StringValue("FIRST")]
        First,
        [StringValue("LAST")]
        Last,
        [StringValue("ALL")]
        All,
        [StringValue("CUSTOM")]
        Custom
    }

}
