/*
 * Holds an image's display width and height; either one may be unset.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Image
{
    public class ImageSize
    {
        public double? Width { get; set; }
        public double? Height { get; set; }

        public ImageSize()
        {
        }
    }
}
