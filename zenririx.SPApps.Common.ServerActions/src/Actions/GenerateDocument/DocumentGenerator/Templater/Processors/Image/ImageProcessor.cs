/*
 * Replaces image tags in a Word template with embedded pictures, in two passes. PrepareData walks
 * the evaluated tag results, nested mappings included, and swaps each image tag's value for a
 * numbered text placeholder, keeping the image data under that placeholder; AddImagePlaceholder
 * registers images the same way for other callers. PostProcess later searches the body, headers
 * and footers for runs holding those placeholders. For each match it loads the image through
 * FileDataProvider, scales and possibly re-encodes it, and adds it as an image part of the part
 * that owns the run. It then puts an inline drawing in place of the placeholder text. The
 * placeholder maps and counter are instance fields, so the same instance must run both passes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using zenririx.CSOM;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerActions.Actions.Common;
using Color = System.Drawing.Color;
using Drawing = DocumentFormat.OpenXml.Wordprocessing.Drawing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Image
{
    /// <summary>
    /// Nothing in the class clears the registered placeholders, so every later PostProcess call on
    /// the same instance searches for all of them again.
    /// </summary>
    public class ImageProcessor : BaseProcessor
    {
        /// <summary>
        /// Shared by PrepareData and AddImagePlaceholder and incremented before use, so the first
        /// placeholder is numbered 1 and numbers never repeat within an instance.
        /// </summary>
        private int imageCounter;
        /// <summary>
        /// Maps placeholder text to image data; PostProcess iterates this map, and each key is the
        /// exact text searched for in the document.
        /// </summary>
        private Dictionary<string, ImageData> imageDictionaryData = new Dictionary<string, ImageData>();
        /// <summary>
        /// Maps a URL to the first placeholder made for it, so PrepareData reuses one placeholder
        /// for a repeated URL; AddImagePlaceholder only fills a missing entry and never reuses one.
        /// </summary>
        private Dictionary<string, string> imageDictionaryDataByUrl = new Dictionary<string, string>();

        private const string IMAGE_PLACEHOLDER_PREFIX = "IMAGE_PLACEHOLDER_";

        public ImageProcessor() : base(SupportedTags.Image)
        { }

        public override DocXEvaluationResultMapping PrepareData(DocXEvaluationResultMapping data)
        {
            // The list is copied but its entries are the same objects, so the TagValue assignment
            // below also changes the entries of data; that is what lets the nested calls further
            // down take effect.
            DocXEvaluationResultMapping result = new DocXEvaluationResultMapping() { EvaluatedResults = new List<DocxEvaluatedResults>(data.EvaluatedResults) };
            string tagToSearch = GetTagNameString();
            for (int index = 0; index < data.EvaluatedResults.Count; index++)
            {
                DocxEvaluatedResults evaluatedResults = data.EvaluatedResults[index];
                // Matched by prefix and case-insensitively, so any tag whose name begins with the
                // image tag name is handled here.
                if (evaluatedResults.Tag.StartsWith(tagToSearch, StringComparison.OrdinalIgnoreCase))
                {
                    // The tag value must be a List<object>; the cast throws InvalidCastException
                    // otherwise.
                    ImageData imageData = ImagePlaceholderProvider.CreateImageData((List<object>)evaluatedResults.TagValue);

                    string placeholder = string.Empty;
                    // An image with no URL gets no placeholder and nothing is registered, so
                    // PostProcess has nothing to insert for it.
                    if (!string.IsNullOrEmpty(imageData.Url))
                    {
                        if (this.imageDictionaryDataByUrl.TryGetValue(imageData.Url, out string existingPlaceholder))
                        {
                            placeholder = existingPlaceholder;
                        }
                        else
                        {
                            // With counter 1 this yields {{IMAGE_PLACEHOLDER_1}}; the doubled
                            // braces in the interpolated string are literal braces.
                            placeholder = $"{{{{{IMAGE_PLACEHOLDER_PREFIX}{++this.imageCounter}}}}}";
                            this.imageDictionaryData.Add(placeholder, imageData);
                            this.imageDictionaryDataByUrl.Add(imageData.Url, placeholder);
                        }
                    }

                    result.EvaluatedResults[index].TagValue = placeholder;
                }
                else if (evaluatedResults.TagValue is List<object>)
                {
                    // Nested mappings are processed for their side effect: the copy they return is
                    // not kept, but their entries are changed in place as described above.
                    foreach (var item in evaluatedResults.TagValue as List<object>)
                    {
                        if (item is DocXEvaluationResultMapping)
                        {
                            PrepareData(item as DocXEvaluationResultMapping);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the placeholder for the caller to put into the document; unlike PrepareData it
        /// makes a new placeholder even for a URL already seen, and it accepts an image with no
        /// URL.
        /// </summary>
        public string AddImagePlaceholder(ImageData imageData)
        {
            string placeholder = $"{{{{{IMAGE_PLACEHOLDER_PREFIX}{++this.imageCounter}}}}}";
            this.imageDictionaryData.Add(placeholder, imageData);

            if (!string.IsNullOrEmpty(imageData.Url) && !this.imageDictionaryDataByUrl.ContainsKey(imageData.Url))
            {
                this.imageDictionaryDataByUrl.Add(imageData.Url, placeholder);
            }

            return placeholder;
        }

        public override bool CanPostProcess()
        {
            return true;
        }

        public override void PostProcess(zenririx.SPApps.Common.ServerActions.ExecutionContext executionContext, WordprocessingDocument wordprocessingDocument)
        {
            // When no placeholder was registered, the document is left untouched and not saved.
            if (this.imageDictionaryData.Count > 0)
            {
                var mainPart = wordprocessingDocument.MainDocumentPart;

                // Each part is passed as its own owner because a relationship id is only valid
                // inside the part that holds the relationship, so a header image must be added to
                // the header part.
                ReplacePlaceholdersWithImages(mainPart.Document.Body, executionContext, mainPart);

                foreach (HeaderPart headerPart in mainPart.HeaderParts)
                {
                    ReplacePlaceholdersWithImages(headerPart.Header, executionContext, headerPart);
                }

                foreach (FooterPart footerPart in mainPart.FooterParts)
                {
                    ReplacePlaceholdersWithImages(footerPart.Footer, executionContext, footerPart);
                }

                // Saving commits the new image parts and drawings to the package.
                wordprocessingDocument.Save();
            }
        }

        /// <summary>
        /// T both receives the image part and supplies its relationship id, so it must be the part
        /// that owns container.
        /// </summary>
        private void ReplacePlaceholdersWithImages<T>(OpenXmlElement container, zenririx.SPApps.Common.ServerActions.ExecutionContext executionContext, T imagePartOwner)
            where T : OpenXmlPartContainer, ISupportedRelationship<ImagePart>
        {
            foreach (var placeholder in this.imageDictionaryData)
            {
                // The key is the placeholder's full text, delimiters included.
                var pattern = placeholder.Key;

                // Loops until GetRunByPattern finds no run with this placeholder, so every
                // occurrence is replaced; the image is fetched and embedded again for each one,
                // each time in its own image part.
                while (DocXUtility.GetRunByPattern(container, pattern) != null)
                {
                    var run = DocXUtility.GetRunByPattern(container, pattern);

                    ImageData imageData = placeholder.Value;
                    using (Stream imageStream = GetImageStream(executionContext, imageData.Url))
                    {
                        string fileName = Path.GetFileName(imageData.Url);
                        string extension = Path.GetExtension(imageData.Url);

                        using (var memoryStream = new MemoryStream())
                        {
                            // The whole image is buffered so it can be decoded and, when no
                            // resizing is needed, fed to the part unchanged.
                            imageStream.CopyTo(memoryStream);
                            using (var image = LoadImage(memoryStream, imageData.Url))
                            {
                                // desiredSize is the display size used for the drawing; scaledSize
                                // is the pixel size stored, aiming at twice the display size
                                // within the limits set in ScaleImageSize.
                                ImageSize desiredSize = GetDesiredImageSize(imageData, image.Size);
                                Size scaledSize = ScaleImageSize(desiredSize, image.Size, 2d, 2400);

                                Stream processedStream = null;

                                PartTypeInfo partType;
                                // When the target equals the source size, the original bytes and
                                // format go in unchanged, which avoids re-encoding and also keeps
                                // any EXIF orientation as stored.
                                if (scaledSize == image.Size)
                                {
                                    processedStream = memoryStream;
                                    processedStream.Position = 0;
                                    partType = GetPartType(extension);
                                }
                                else
                                {
                                    // 0x0112 is the EXIF Orientation tag; only values 6, 3 and 8,
                                    // which are pure rotations, are applied, and the mirrored
                                    // values fall back to no change.
                                    if (image.PropertyIdList.Contains(0x0112))
                                    {
                                        var orientationProperty = image.GetPropertyItem(0x0112).Value[0];
                                        RotateFlipType flipType = orientationProperty switch
                                        {
                                            6 => RotateFlipType.Rotate90FlipNone,
                                            3 => RotateFlipType.Rotate180FlipNone,
                                            8 => RotateFlipType.Rotate270FlipNone,
                                            _ => RotateFlipType.RotateNoneFlipNone,
                                        };

                                        if (flipType != RotateFlipType.RotateNoneFlipNone)
                                        {
                                            image.RotateFlip(flipType);
                                            // A quarter turn swaps width and height, so both sizes
                                            // are worked out again from the turned image.
                                            desiredSize = GetDesiredImageSize(imageData, image.Size);
                                            scaledSize = ScaleImageSize(desiredSize, image.Size, 2d, 2400);
                                        }
                                    }

                                    // partType follows the encoder actually used, which can differ
                                    // from the file's extension.
                                    processedStream = ResizeAndConvertImage(image, scaledSize, extension, out partType);
                                }

                                try
                                {
                                    // AddImagePart creates the part and its relationship on the
                                    // owner; FeedData then writes the bytes, which is why the
                                    // stream is rewound first.
                                    ImagePart part = imagePartOwner.AddImagePart(partType);

                                    processedStream.Position = 0;
                                    part.FeedData(processedStream);

                                    string imageRelationshipId = imagePartOwner.GetIdOfPart(part);
                                    var drawing = GetDrawingForExternalImage(imageRelationshipId, fileName, desiredSize);
                                    // Every Text child of the run is removed, so any other text
                                    // sharing the run with the placeholder goes as well; the
                                    // drawing then takes its place.
                                    run.RemoveAllChildren<Text>();
                                    run.AppendChild(drawing);
                                }
                                finally
                                {
                                    // memoryStream belongs to the enclosing using block; only a
                                    // stream made by ResizeAndConvertImage is disposed here.
                                    if (!ReferenceEquals(processedStream, memoryStream))
                                    {
                                        processedStream.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decodes from a copy of the bytes because GDI+ needs its source stream kept open for the
        /// image's lifetime; the copy leaves memoryStream free to be rewound and fed to the part.
        /// Undecodable data, which GDI+ reports as ArgumentException or OutOfMemoryException,
        /// becomes an error naming the URL.
        /// </summary>
        private static System.Drawing.Image LoadImage(MemoryStream memoryStream, string url)
        {
            try
            {
                return System.Drawing.Image.FromStream(new MemoryStream(memoryStream.ToArray()));
            }
            catch (Exception ex) when (ex is ArgumentException || ex is OutOfMemoryException)
            {
                throw new Exception($"ERROR: Finding image with URL {url} failed. Cannot be opened as image. {ex.GetType().Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// ImagePlaceholderProvider decides the display size from the image data and the actual
        /// size; GetDrawingForExternalImage treats the result as pixels.
        /// </summary>
        private static ImageSize GetDesiredImageSize(ImageData imageData, Size actualSize)
        {
            return ImagePlaceholderProvider.GetDisplaySize(imageData, actualSize.Width, actualSize.Height);
        }

        /// <summary>
        /// Doubles the desired size, shrinks it proportionally to fit the source and then to fit
        /// maxDimension on the longer side, but never returns less than the desired size on either
        /// axis. A 4000x3000 source shown at 400x300 gives 800x600. A 1000x750 source shown at
        /// 800x600 gives 1600x1200, reduced by 0.625 to 1000x750, which equals the source, so no
        /// resize happens.
        /// </summary>
        private static Size ScaleImageSize(ImageSize desiredSize, Size actualSize, double scale, int maxDimension)
        {
            double desiredWidth = desiredSize.Width.GetValueOrDefault();
            double desiredHeight = desiredSize.Height.GetValueOrDefault();

            // A missing or non-positive desired dimension falls back to the source's own
            // dimension.
            if (desiredWidth <= 0)
            {
                desiredWidth = actualSize.Width;
            }

            if (desiredHeight <= 0)
            {
                desiredHeight = actualSize.Height;
            }

            double width = desiredWidth * scale;
            double height = desiredHeight * scale;

            // Caps the target at the source size, using the smaller ratio so the aspect ratio is
            // kept.
            if (actualSize.Width > 0 && actualSize.Height > 0)
            {
                if (width > actualSize.Width || height > actualSize.Height)
                {
                    double ratio = Math.Min(actualSize.Width / width, actualSize.Height / height);
                    width *= ratio;
                    height *= ratio;
                }
            }

            if (maxDimension > 0)
            {
                double maxValue = Math.Max(width, height);
                if (maxValue > maxDimension)
                {
                    double ratio = maxDimension / maxValue;
                    width *= ratio;
                    height *= ratio;
                }
            }

            // This floor overrides both caps: for a 6000x3000 source shown at 3000x1500 the cap
            // gives 2400x1200, raised back here to 3000x1500, and a 200x100 source shown at
            // 400x200 is enlarged to 400x200.
            if (width < desiredWidth)
            {
                width = desiredWidth;
            }

            if (height < desiredHeight)
            {
                height = desiredHeight;
            }

            // Rounded and kept at least 1 so the Bitmap constructor gets a valid size.
            int scaledWidth = Math.Max(1, (int)Math.Round(width));
            int scaledHeight = Math.Max(1, (int)Math.Round(height));

            return new Size(scaledWidth, scaledHeight);
        }

        /// <summary>
        /// Returns a rewound stream that the caller must dispose; originalImage itself is only read
        /// from, and it is not disposed here.
        /// </summary>
        private static MemoryStream ResizeAndConvertImage(System.Drawing.Image originalImage, Size targetSize, string extension, out PartTypeInfo partType)
        {
            // Keeps the source's dpi on the new bitmaps, using 96 when the source reports none.
            float horizontalResolution = originalImage.HorizontalResolution > 0 ? originalImage.HorizontalResolution : 96f;
            float verticalResolution = originalImage.VerticalResolution > 0 ? originalImage.VerticalResolution : 96f;

            System.Drawing.Image workingImage = originalImage;
            Bitmap intermediateImage = null;

            try
            {
                int currentWidth = originalImage.Width;
                int currentHeight = originalImage.Height;

                // Halves step by step while either side is more than twice the target, never going
                // below the target, since one large bicubic reduction loses detail. For 4000x3000
                // to 800x600: 2000x1500, then 1000x750, then a final draw to 800x600.
                while (currentWidth > targetSize.Width * 2 || currentHeight > targetSize.Height * 2)
                {
                    int nextWidth = Math.Max(currentWidth / 2, targetSize.Width);
                    int nextHeight = Math.Max(currentHeight / 2, targetSize.Height);

                    Bitmap halvedBitmap = new Bitmap(nextWidth, nextHeight, PixelFormat.Format32bppArgb);
                    halvedBitmap.SetResolution(horizontalResolution, verticalResolution);

                    DrawImageWithHighQuality(workingImage, halvedBitmap, currentWidth, currentHeight, nextWidth, nextHeight);

                    // Each step's previous bitmap is disposed once the next one is drawn; the last
                    // one is disposed in finally.
                    if (intermediateImage != null)
                    {
                        intermediateImage.Dispose();
                    }

                    intermediateImage = halvedBitmap;
                    workingImage = halvedBitmap;
                    currentWidth = nextWidth;
                    currentHeight = nextHeight;
                }

                using (var resizedBitmap = new Bitmap(targetSize.Width, targetSize.Height, PixelFormat.Format32bppArgb))
                {
                    resizedBitmap.SetResolution(horizontalResolution, verticalResolution);

                    DrawImageWithHighQuality(workingImage, resizedBitmap, currentWidth, currentHeight, targetSize.Width, targetSize.Height);

                    var processedStream = new MemoryStream();
                    string normalizedExtension = (extension ?? string.Empty).ToLowerInvariant();

                    // PNG, GIF and BMP sources are written as PNG; any other extension, including
                    // a missing one, becomes JPEG at quality 92.
                    if (normalizedExtension == ".png" || normalizedExtension == ".gif" || normalizedExtension == ".bmp")
                    {
                        resizedBitmap.Save(processedStream, ImageFormat.Png);
                        partType = ImagePartType.Png;
                    }
                    else
                    {
                        var encoder = ImageCodecInfo.GetImageEncoders().First(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                        var encoderParameters = new EncoderParameters(1)
                        {
                            Param = { [0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 92L) }
                        };

                        resizedBitmap.Save(processedStream, encoder, encoderParameters);
                        partType = ImagePartType.Jpeg;
                    }

                    processedStream.Position = 0;
                    return processedStream;
                }
            }
            finally
            {
                if (intermediateImage != null)
                {
                    intermediateImage.Dispose();
                }
            }
        }

        /// <summary>
        /// Draws the whole source rectangle scaled into the destination with the highest-quality
        /// settings.
        /// </summary>
        private static void DrawImageWithHighQuality(System.Drawing.Image source, Bitmap destination, int srcWidth, int srcHeight, int targetWidth, int targetHeight)
        {
            using (var graphics = System.Drawing.Graphics.FromImage(destination))
            {
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                using (var wrapModeAttributes = new ImageAttributes())
                {
                    // Mirrored tiling gives bicubic sampling real pixels beyond the edges, which
                    // avoids a faint border around the resized image.
                    wrapModeAttributes.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                    graphics.DrawImage(source, new System.Drawing.Rectangle(0, 0, targetWidth, targetHeight), 0, 0, srcWidth, srcHeight, GraphicsUnit.Pixel, wrapModeAttributes);
                }
            }
        }

        /// <summary>
        /// Builds an inline picture that points at the image part through imageRelationshipId,
        /// sized at 9525 EMU per pixel (914400 per inch at 96 dpi), so 400 px becomes 3,810,000
        /// EMU.
        /// </summary>
        private Drawing GetDrawingForExternalImage(string imageRelationshipId, string filename, ImageSize size)
        {
            const int emusPerPixel = 9525;

            // Both Width and Height must be set; .Value on a null product throws
            // InvalidOperationException.
            int widthEmu = (int)(size.Width * emusPerPixel).Value;
            int heightEmu = (int)(size.Height * emusPerPixel).Value;

            // The aspect ratio is locked and the blip is stretched to fill the extent, so the
            // picture shows at exactly this size.
            var element = new Drawing(
                new DW.Inline(
                    new DW.Extent() { Cx = widthEmu, Cy = heightEmu },
                    new DW.EffectExtent()
                    {
                        LeftEdge = 0L,
                        TopEdge = 0L,
                        RightEdge = 0L,
                        BottomEdge = 0L
                    },
                    new DW.DocProperties()
                    {
                        Id = (UInt32Value)1U,
                        Name = $"Image{1}"
                    },
                    new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks() { NoChangeAspect = true }),
                    new A.Graphic(
                        new A.GraphicData(
                            new PIC.Picture(
                                new PIC.NonVisualPictureProperties(
                                    new PIC.NonVisualDrawingProperties
                                    {
                                        Id = (UInt32Value)1U,
                                        Name = filename
                                    },
                                    new PIC.NonVisualPictureDrawingProperties(new A.PictureLocks
                                    {
                                        NoChangeAspect = true,
                                        NoChangeArrowheads = true
                                    })),
                                new PIC.BlipFill(
                                    new A.Blip(
                                        new A.BlipExtensionList(
                                            new A.BlipExtension(new DocumentFormat.OpenXml.Office2010.Drawing.UseLocalDpi() { Val = false })
                                            { Uri = PictureUris.UseLocalDpiExtensionUri }))
                                    { Embed = imageRelationshipId, CompressionState = A.BlipCompressionValues.None },
                                    new A.Stretch(new A.FillRectangle())),
                                new PIC.ShapeProperties(
                                    new A.Transform2D(
                                        new A.Offset { X = 0L, Y = 0L },
                                        new A.Extents { Cx = widthEmu, Cy = heightEmu }),
                                    new A.PresetGeometry(new A.AdjustValueList())
                                    { Preset = A.ShapeTypeValues.Rectangle }
                                )
                                { BlackWhiteMode = A.BlackWhiteModeValues.Auto }))
                        {
                            Uri = PictureUris.GraphicDataUri
                        }))
                {
                    DistanceFromTop = (UInt32Value)0U,
                    DistanceFromBottom = (UInt32Value)0U,
                    DistanceFromLeft = (UInt32Value)0U,
                    DistanceFromRight = (UInt32Value)0U,
                });
            return element;
        }

        /// <summary>
        /// Resolves the URL to a server-relative path, passing the supported image extensions, then
        /// opens the file with the app principal's context; the caller owns and disposes the
        /// stream.
        /// </summary>
        private Stream GetImageStream(zenririx.SPApps.Common.ServerActions.ExecutionContext executionContext, string imageFullPath)
        {
            FileDataProvider fileProvider = new FileDataProvider(executionContext.AppPrincialContext);
            string serverRelativeUrl = ImagePlaceholderProvider.ResolveImageServerRelativeUrl(executionContext, imageFullPath, ImagePlaceholderProvider.SupportedImageExtensions);

            // Only the load is wrapped; a failure while resolving the path propagates unchanged.
            try
            {
                return fileProvider.LoadFileStream(serverRelativeUrl);
            }
            catch (Exception ex)
            {
                throw new Exception($"ERROR: Finding image with URL {imageFullPath} failed. " +
                    "See the nested exception.", ex);
            }
        }

        /// <summary>
        /// Used only when the original bytes are embedded unchanged; an unknown or missing
        /// extension is declared as PNG.
        /// </summary>
        private PartTypeInfo GetPartType(string extension)
        {
            extension = (extension ?? string.Empty).ToLower();
            return extension switch
            {
                ".png" => ImagePartType.Png,
                ".jpeg" => ImagePartType.Jpeg,
                ".jpg" => ImagePartType.Jpeg,
                ".gif" => ImagePartType.Gif,
                ".bmp" => ImagePartType.Bmp,
                ".svg" => ImagePartType.Svg,
                _ => ImagePartType.Png,
            };
        }
    }
}
