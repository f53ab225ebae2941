/*
 * Carries an image URL with an optional width and height and optional minimum and maximum bounds
 * for each, all as nullable doubles.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Image
{
    public class ImageData
    {
       public string Url { get; set; }

       public double? Width { get; set; }

       public double? Height { get; set; }

       public double? Maxwidth { get; set; }

       public double? Maxheight { get; set; }

       public double? Minwidth { get; set; }

       public double? Minheight { get; set; }
    }
}
