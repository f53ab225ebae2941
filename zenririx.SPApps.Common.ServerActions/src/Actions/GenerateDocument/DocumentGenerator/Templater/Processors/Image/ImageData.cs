namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Image
{
    public class ImageData
    {
        public string Url { get; set; }

        /// <summary>
        /// All dimensions are null when not given or unparsable. Only values above 0 take effect in
        /// GetDisplaySize, except the Min* bounds, which are compared against any value.
        /// </summary>
        public double? Width { get; set; }
        public double? Height { get; set; }
        public double? Maxwidth { get; set; }
        public double? Maxheight { get; set; }
        public double? Minwidth { get; set; }
        public double? Minheight { get; set; }

        /// <summary>
        /// When true, the image is placed over the table cell.
        /// </summary>
        public bool? PlaceOverCell { get; set; }
    }
}
