namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Image
{
    /// <summary>
    /// Both dimensions are nullable so a size can be given for width only, height only, or neither.
    /// </summary>
    public class ImageSize
    {
        /// <summary>
        /// Gets or sets the width .
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public double? Width { get; set; }

        /// <summary>
        /// Gets or sets the height .
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public double? Height { get; set; }
    }
}
