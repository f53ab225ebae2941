namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Image
{
    // Written from ImageProcessor's picture markup; the values are the ones the first commit's other copy of
    // the processor (ImageProcessor.2.cs) writes in the same two places.
    internal static class PictureUris
    {
        /// <summary>The graphic data URI of a picture.</summary>
        public const string GraphicDataUri = "http://schemas.openxmlformats.org/drawingml/2006/picture";

        /// <summary>The URI of the blip extension that holds UseLocalDpi.</summary>
        public const string UseLocalDpiExtensionUri = "{28A0092B-C50C-407E-A947-70E740481C1C}";
    }
}
