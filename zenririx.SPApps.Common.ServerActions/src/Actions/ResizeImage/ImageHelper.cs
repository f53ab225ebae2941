using System.Drawing;
using System.Drawing.Imaging;

namespace zenririx.SPApps.Common.ServerActions.Actions.ResizeImage
{
    /// <summary>
    /// Defines a set of helper function for resizing images in C#
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// A method for reducing the file size of a PNG
        /// </summary>
        /// <param name="sourceBmp"></param>
        public static Bitmap OptimizePngSize(Bitmap sourceBmp)
        {
            // The rectangle covers the whole image, so the clone keeps the full width and height.
            Rectangle section = new Rectangle(0, 0, sourceBmp.Width, sourceBmp.Height);
            // Converting to 8 bits per pixel indexed limits the image to a 256-color palette,
            // which is where the size reduction comes from; the source bitmap is left untouched
            // and still needs disposing by the caller.
            return sourceBmp.Clone(section, PixelFormat.Format8bppIndexed);
        }

        /// <summary>
        /// A method for converting a bitmap image to gray scale
        /// </summary>
        /// <param name="original"></param>
        public static Bitmap MakeGrayscale(Bitmap original)
        {
            //create a blank bitmap the same size as original
            Bitmap newBitmap = new Bitmap(original.Width, original.Height);

            //get a graphics object from the new image
            using (Graphics g = Graphics.FromImage(newBitmap))
            {
                //create the grayscale ColorMatrix
                ColorMatrix colorMatrix =
                   new ColorMatrix(
                      new float[][]
                      {
                         new float[] {.3f, .3f, .3f, 0, 0},
                         new float[] {.59f, .59f, .59f, 0, 0},
                         new float[] {.11f, .11f, .11f, 0, 0},
                         new float[] {0, 0, 0, 1, 0},
                         new float[] {0, 0, 0, 0, 1}
                   });

                //create some image attributes
                using (ImageAttributes attributes = new ImageAttributes())
                {
                    //set the color matrix attribute
                    attributes.SetColorMatrix(colorMatrix);

                    //draw the original image on the new image using the grayscale color matrix
                    g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height),
                       0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);
                }
            }
            // Each output channel is 0.3 R + 0.59 G + 0.11 B with alpha unchanged, for example
            // pure red (255,0,0) becomes about (76,76,76); the caller owns and must dispose the
            // returned bitmap.
            return newBitmap;
        }
    }
}
