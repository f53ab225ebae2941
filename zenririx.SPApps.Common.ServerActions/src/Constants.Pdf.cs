namespace zenririx.SPApps.Common.ServerActions
{
    /// <summary>Values the PDF, QR code and image actions read (merge PDF documents, generate QR code).</summary>
    public static partial class Constants
    {
        public const string FILE_EXTENSION_PDF = ".pdf";
        public const string COMMA = ",";
        public const string SLASH = "/";

        public static class StringTypes
        {
            /// <summary>Start of the message for a required setting that evaluated empty ("Property QRCode must have a value.").</summary>
            public const string STR_TYPE_CUSTOM_RECIPIENTS = "Property ";
        }

        public static class ExceptionMessages
        {
            public const string CHOOSE_RESULTS_OUTPUT_TYPE = "Please choose how the result is returned: save to library or store as base64.";
        }
    }
}
