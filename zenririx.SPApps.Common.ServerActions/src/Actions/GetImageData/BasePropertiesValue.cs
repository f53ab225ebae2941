namespace zenririx.SPApps.Common.ServerActions.Common
{
    /// <summary>Values the image actions (get image data, generate QR code) read.</summary>
    public static partial class BasePropertiesValue
    {
        /// <summary>The server-relative URL field of a list item's file.</summary>
        public const string FILE_REF = "FileRef";
        public const string IMAGE_EXT_PNG = ".png";
        /// <summary>{0}: the image's server-relative URL.</summary>
        public const string IMAGE_METADATA_NOT_CONTAIN_GPS_WARNING = "The metadata of the image {0} does not contain a GPS position.";
        /// <summary>End of the message for a required setting that evaluated empty.</summary>
        public const string StringTypeCustomRecipientsValue = "must have a value.";
    }
}
