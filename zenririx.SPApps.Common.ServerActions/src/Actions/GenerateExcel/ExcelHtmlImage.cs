namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    /// <summary>
    /// An image found in HTML content. Dimensions are only set when the image tag
    /// declares them - otherwise the image keeps its natural size.
    /// </summary>
    public class ExcelHtmlImage
    {
        public string Src { get; set; }
        /// <summary>
        /// Null, or greater than 0 when set.
        /// </summary>
        public double? Width { get; set; }
        public double? Height { get; set; }
    }
}
