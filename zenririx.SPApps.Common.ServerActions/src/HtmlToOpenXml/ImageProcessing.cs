namespace HtmlToOpenXml
{
    /// <summary>
    /// The options for embedding image data.
    /// </summary>
    public enum ImageProcessing
    {
        /// <summary>
        /// Ignore the image completely.
        /// </summary>
        Ignore,

        /// <summary>
        /// Try to download the image element source automatically.
        /// </summary>
        AutomaticDownload,

        /// <summary>
        /// Trigger the <see cref="HtmlConverter.ImageHandler"/> event when a image element is found.
        /// </summary>
        ManualProvisioning,
    }
}
