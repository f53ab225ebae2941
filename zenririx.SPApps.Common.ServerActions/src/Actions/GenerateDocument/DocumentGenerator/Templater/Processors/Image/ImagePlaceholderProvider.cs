/*
 * Reads image placeholder metadata into ImageData, works out the size the image is shown at, and
 * checks that an image URL is an allowed image file under the current web. CreateImageData parses
 * the key/value list. GetDisplaySize combines those sizing options with the image's own pixel size
 * into a final size. ResolveImageServerRelativeUrl validates the location. The three share no
 * state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerUtilities.Urls;
using ExecutionContext = zenririx.SPApps.Common.ServerActions.ExecutionContext;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Image
{
    public static class ImagePlaceholderProvider
    {
        /// <summary>
        /// File extensions the metadata processor embeds natively as pictures.
        /// </summary>
        public static readonly string[] SupportedImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".svg" };

        public static ImageData CreateImageData(List<object> tagValues)
        {
            var imageData = new ImageData();
            // Each element must be a KeyValuePair<string, object>, since foreach casts it. Keys
            // match case-sensitively and unknown keys are ignored. A later duplicate key
            // overwrites an earlier one, with null if its value doesn't parse.
            foreach (KeyValuePair<string, object> metaData in tagValues)
            {
                switch (metaData.Key)
                {
                    case "url":
                        imageData.Url = metaData.Value?.ToString();
                        break;
                    case "width":
                        imageData.Width = ToDouble(metaData.Value);
                        break;
                    case "height":
                        imageData.Height = ToDouble(metaData.Value);
                        break;
                    case "maxwidth":
                        imageData.Maxwidth = ToDouble(metaData.Value);
                        break;
                    case "maxheight":
                        imageData.Maxheight = ToDouble(metaData.Value);
                        break;
                    case "minwidth":
                        imageData.Minwidth = ToDouble(metaData.Value);
                        break;
                    case "minheight":
                        imageData.Minheight = ToDouble(metaData.Value);
                        break;
                    case "placeovercell":
                        imageData.PlaceOverCell = IsTrue(metaData.Value);
                        break;
                }
            }
            return imageData;
        }

        /// <summary>
        /// Works out the display size for the image, preserving the aspect ratio.
        /// Width/Height win, then Max*; otherwise the original size (capped at 1024 px)
        /// is used. Min* is applied afterwards.
        /// </summary>
        public static ImageSize GetDisplaySize(ImageData meta, int origWidth, int origHeight)
        {
            double width, height;
            // Null or non-positive options fail these lifted comparisons, so only positive values
            // select a branch. When both Width and Height are given, the aspect ratio is not kept.
            if (meta.Width > 0 && meta.Height > 0)
            {
                width = meta.Width.Value;
                height = meta.Height.Value;
            }
            else if (meta.Width > 0)
            {
                width = meta.Width.Value;
                // Example: an 800x600 image with Width 400 gets height 300. An original width of 0
                // falls back to a square.
                height = origWidth > 0 ? (origHeight * width / origWidth) : width;
            }
            else if (meta.Height > 0)
            {
                height = meta.Height.Value;
                width = origHeight > 0 ? (origWidth * height / origHeight) : height;
            }
            else if (meta.Maxwidth > 0 || meta.Maxheight > 0)
            {
                // A missing limit becomes double.MaxValue, which never scales. A limit that is set
                // but not positive is ignored inside ScaleWithMax. The scaled size is rounded up
                // to whole units.
                double maxW = meta.Maxwidth ?? double.MaxValue;
                double maxH = meta.Maxheight ?? double.MaxValue;
                ScaleWithMax((double)origWidth, (double)origHeight, maxW, maxH, out width, out height);
                width = Math.Ceiling(width);
                height = Math.Ceiling(height);
            }
            else if (origWidth > origHeight && origWidth > 1024)
            {
                width = 1024;
                height = 1024d * origHeight / origWidth;
            }
            else if (origHeight >= origWidth && origHeight > 1024)
            {
                height = 1024;
                width = 1024d * origWidth / origHeight;
            }
            else
            {
                width = origWidth;
                height = origHeight;
            }

            // Min* is applied last: it may scale the image beyond the other constraints.
            if (meta.Minwidth != null && width < meta.Minwidth.Value && width > 0)
            {
                // Example: a 100x50 size with Minwidth 200 becomes 200x100, and a Minheight of 150
                // then makes it 300x150. The test for a value above zero avoids dividing by zero.
                var ratio = meta.Minwidth.Value / width;
                width = meta.Minwidth.Value;
                height *= ratio;
            }

            if (meta.Minheight != null && height < meta.Minheight.Value && height > 0)
            {
                var ratio = meta.Minheight.Value / height;
                height = meta.Minheight.Value;
                width *= ratio;
            }

            return new ImageSize { Width = width, Height = height };
        }

        /// <summary>
        /// Validates the image URL (converted to a server-relative URL) and checks
        /// that it points to an image inside the current site.
        /// </summary>
        public static string ResolveImageServerRelativeUrl(ExecutionContext executionContext, string imageUrl, IEnumerable<string> allowedExtensions)
        {
            var imageLocation = imageUrl;
            // A URL that is not already server-relative is converted first, so both the extension
            // check and the site check run on a server-relative path.
            if (!imageLocation.IsServerRelativeUrl())
            {
                imageLocation = imageUrl.GetRelativeUrl();
            }

            var extension = System.IO.Path.GetExtension(imageLocation);
            // The comparison is exact and case-sensitive, so "photo.PNG" fails against a
            // lower-case list. A path without an extension yields an empty string, which matches
            // no entry that starts with a dot.
            if (!allowedExtensions.Any(x => x == extension))
            {
                throw new Exception($"Image must end with one of the supported image extensions.");
            }

            var path = executionContext.WebUrl.GetRelativeUrl();
            // Trimming and re-adding the slash turns both "/sites/a" and "/sites/a/" into
            // "/sites/a/", so "/sites/ab/x.png" does not pass as inside "/sites/a". A root web
            // yields just "/".
            var sitePrefix = path.TrimEnd('/') + "/";
            // A prefix match on the site's relative path that ends at a segment boundary;
            // parent-directory segments are not accepted.
            if (!imageLocation.StartsWith(sitePrefix, StringComparison.OrdinalIgnoreCase)
                || Uri.UnescapeDataString(imageLocation).Split('/', '\\').Any(s => s == ".."))
            {
                throw new Exception($"Image must be in the same site collection as this action.");
            }

            return imageLocation;
        }

        /// <summary>
        /// Scales w x h down (preserving the aspect ratio) until it fits into maxW x maxH.
        /// </summary>
        private static void ScaleWithMax(double width, double height, double maxW, double maxH, out double outWidth, out double outHeight)
        {
            outWidth = width;
            outHeight = height;
            // Width is fitted first, then height is checked on the already scaled values. For
            // example, 2000x1000 with limits 500x200 first becomes 500x250, then 400x200.
            if (maxW > 0 && outWidth > maxW)
            {
                var ratio = maxW / outWidth;
                outWidth = maxW;
                outHeight = outHeight * ratio;
            }
            if (maxH > 0 && outHeight > maxH)
            {
                var ratio = maxH / outHeight;
                outHeight = maxH;
                outWidth = outWidth * ratio;
            }
        }

        private static bool IsTrue(object value)
        {
            // After trimming, only "true" in any case or "1" count as true. Null and any other
            // text give false, not null.
            string s = value != null ? value.ToString().Trim() : null;
            return string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) || s == "1";
        }

        private static double? ToDouble(object value)
        {
            // Parsing uses the invariant culture with NumberStyles.Float, so "1.5" and "1e2"
            // parse, while "1,5" and "120px" give null.
            return double.TryParse(value != null ? value.ToString() : null, NumberStyles.Float, CultureInfo.InvariantCulture, out double result)
                ? (double?)result
                : null;
        }
    }
}
