/*
 * Replaces image tags in a Word template with pictures loaded from the current web. PrepareData
 * runs first: it reads each image tag's settings into an ImageData, files it under a numbered
 * placeholder name, and sets that name as the tag's value. PostProcess runs after the document is
 * written. It searches the body, headers and footers for runs holding each placeholder in braces,
 * loads and sizes the image, and swaps the run's text for an inline drawing. The two phases share
 * _imageCounter, _imagePlaceholders and _urlToPlaceholderMap, so PrepareData or
 * AddImagePlaceholder must fill them before PostProcess can place anything.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using A = DocumentFormat.OpenXml.Drawing;
using A14 = DocumentFormat.OpenXml.Office2010.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using SDrawing = System.Drawing;


namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Image
{
    public class ImageProcessor : BaseProcessor
    {
        /// <summary>
        /// Forms the middle of every placeholder name, between the "s_" start and the counter.
        /// </summary>
        private static readonly string ImageTagToPlaceHolderPrefix = "image";
        /// <summary>
        /// Only ever increased before use, so the first placeholder ends in 1, the next in 2, and
        /// so on for the life of this processor.
        /// </summary>
        private int _imageCounter;
        /// <summary>
        /// Maps each placeholder name to the image settings it stands for; PostProcess walks this
        /// map to find the runs to replace.
        /// </summary>
        private Dictionary<string, ImageData> _imagePlaceholders = new Dictionary<string, ImageData>();
        /// <summary>
        /// Maps an image url to its first placeholder, so repeated tags pointing at one url share a
        /// single placeholder in PrepareData.
        /// </summary>
        private Dictionary<string, string> _urlToPlaceholderMap = new Dictionary<string, string>();
        public ImageProcessor()
            : base(SupportedTags.Image)
        {
        }

        private int GetImageCounter()
        {
            return _imageCounter;
        }

        private void SetImageCounter(int value)
        {
            _imageCounter = value;
        }

        /// <summary>
        /// Tags are matched by prefix against the processor's tag name, ignoring case; other tags
        /// whose value is a list are searched for nested results.
        /// </summary>
        public override DocXEvaluationResultMapping PrepareData(DocXEvaluationResultMapping data)
        {
            // The new list holds the same result objects as data, so setting TagValue on an item
            // below also changes that item in data.
            DocXEvaluationResultMapping newResult = new DocXEvaluationResultMapping()
            {
                EvaluatedResults = new List<DocxEvaluatedResults>(data.EvaluatedResults)
            };

            string usedTag = GetTagNameString();
            for (int i = 0; i < data.EvaluatedResults.Count; i++)
            {
                DocxEvaluatedResults result = data.EvaluatedResults[i];

                if (result.Tag.StartsWith(usedTag, StringComparison.OrdinalIgnoreCase))
                {
                    ImageData imageData = new ImageData();
                    // Each item of an image tag's value is cast to a key/value pair, so the value
                    // must be a list of KeyValuePair<string, object>. Keys are compared
                    // case-sensitively, and unknown keys are skipped.
                    foreach (KeyValuePair<string, object> row in (List<object>)result.TagValue)
                    {
                        string key = row.Key;
                        if (key != null)
                        {
                            // Branches on key length first, and for the eight- and nine-letter
                            // keys on the second letter, before the full comparison; "maxwidth"
                            // and "minwidth" differ only from that letter.
                            switch (key.Length)
                            {
                                case 3:
                                    if (key == "url")
                                    {
                                        imageData.Url = row.Value?.ToString();
                                    }
                                    continue;
                                case 5:
                                    if (key == "width")
                                    {
                                        // Sizes come through GetDoubleValue, so a value that does
                                        // not parse leaves the field null, and later size checks
                                        // treat it as unset.
                                        imageData.Width = GetDoubleValue(row.Value);
                                    }
                                    continue;
                                case 6:
                                    if (key == "height")
                                    {
                                        imageData.Height = GetDoubleValue(row.Value);
                                    }
                                    continue;
                                case 8:
                                    switch (key[1])
                                    {
                                        case 'a':
                                            if (key == "maxwidth")
                                            {
                                                imageData.Maxwidth = GetDoubleValue(row.Value);
                                            }
                                            continue;
                                        case 'i':
                                            if (key == "minwidth")
                                            {
                                                imageData.Minwidth = GetDoubleValue(row.Value);
                                            }
                                            continue;
                                    }
                                    continue;
                                case 9:
                                    switch (key[1])
                                    {
                                        case 'a':
                                            if (key == "maxheight")
                                            {
                                                imageData.Maxheight = GetDoubleValue(row.Value);
                                            }
                                            continue;
                                        case 'i':
                                            if (key == "minheight")
                                            {
                                                imageData.Minheight = GetDoubleValue(row.Value);
                                            }
                                            continue;
                                    }
                                    continue;
                            }
                        }
                    }

                    // Without a url the tag gets an empty value and nothing is registered, so
                    // PostProcess has no run to replace for it.
                    string placeholderTag = string.Empty;
                    if (!string.IsNullOrEmpty(imageData.Url))
                    {
                        // A repeated url reuses its placeholder. For example, two tags with the
                        // same url both get "s_image1" and share one ImageData, the first one's
                        // sizes.
                        if (_urlToPlaceholderMap.TryGetValue(imageData.Url, out var existingPlaceholder))
                        {
                            placeholderTag = existingPlaceholder;
                        }
                        else
                        {
                            // Pre-increment gives "s_image1" when the counter is at 0, and leaves
                            // the counter at 1 for the next image.
                            placeholderTag = $"s_{ImageTagToPlaceHolderPrefix}{++_imageCounter}";
                            _imagePlaceholders.Add(placeholderTag, imageData);
                            _urlToPlaceholderMap.Add(imageData.Url, placeholderTag);
                        }
                    }

                    newResult.EvaluatedResults[i].TagValue = placeholderTag;
                }
                else if (result.TagValue is List<object>)
                {
                    // Nested mappings are handled by recursion. The returned copy is ignored;
                    // their placeholders take effect because the nested result objects are changed
                    // in place.
                    foreach (var sub in (List<object>)result.TagValue)
                    {
                        if (sub is DocXEvaluationResultMapping)
                        {
                            PrepareData(sub as DocXEvaluationResultMapping);
                        }
                    }
                }
            }
            return newResult;
        }

        /// <summary>
        /// Always creates a new placeholder, even for a url that is already mapped, and records the
        /// url only if it is not yet mapped. Later PrepareData calls for that url still reuse the
        /// first placeholder.
        /// </summary>
        public string AddImagePlaceholder(ImageData imageData)
        {
            string placeholderTag = $"s_{ImageTagToPlaceHolderPrefix}{++_imageCounter}";
            _imagePlaceholders.Add(placeholderTag, imageData);
            if (!string.IsNullOrEmpty(imageData.Url) && !_urlToPlaceholderMap.ContainsKey(imageData.Url))
            {
                _urlToPlaceholderMap.Add(imageData.Url, placeholderTag);
            }
            return placeholderTag;
        }

        public override bool CanPostProcess()
        {
            return true;
        }

        public override void PostProcess(ExecutionContext executionContext, WordprocessingDocument wordprocessingDocument)
        {
            // With no placeholders registered, the document is neither searched nor saved.
            if (_imagePlaceholders.Count > 0)
            {
                MainDocumentPart mainPart = wordprocessingDocument.MainDocumentPart;
                // Each header and footer is passed as its own part, so its image parts and
                // relationship ids are created in that part, where the drawing that uses them
                // lives.
                ProcessElement(mainPart.Document.Body, executionContext, mainPart);
                foreach (HeaderPart p in mainPart.HeaderParts)
                {
                    ProcessElement(p.Header, executionContext, p);
                }
                foreach (FooterPart p in mainPart.FooterParts)
                {
                    ProcessElement(p.Footer, executionContext, p);
                }
                wordprocessingDocument.Save();
            }
        }

        private void ProcessElement<T>(DocumentFormat.OpenXml.OpenXmlElement element, ExecutionContext executionContext, T part) where T : OpenXmlPartContainer, ISupportedRelationship<ImagePart>
        {
            // For each placeholder, every run holding it in braces is replaced, one run per pass,
            // until none is found.
            foreach (var row in _imagePlaceholders)
            {
                string pattern = "{" + row.Key + "}";
                // The loop ends only because the matched run loses its Text children below; a run
                // that kept the pattern would be found again on each pass.
                while (DocXUtility.GetRunByPattern(element, pattern) != null)
                {
                    Run run = DocXUtility.GetRunByPattern(element, pattern);
                    ImageData imageData = row.Value;

                    // The image is loaded again for every matching run, and each run gets its own
                    // image part, even when one placeholder appears several times.
                    using (Stream imageStream = GetImageData(executionContext, imageData.Url))
                    {
                        SDrawing.Image image;
                        string fileName = Path.GetFileName(imageData.Url);
                        string extension = Path.GetExtension(imageData.Url);

                        // The raw bytes are kept in sourceStream while the Image reads from a
                        // separate copy, so sourceStream can still be embedded unchanged when no
                        // resize is needed.
                        using (var sourceStream = new MemoryStream())
                        {
                            imageStream.CopyTo(sourceStream);
                            using (image = SDrawing.Image.FromStream(new MemoryStream(sourceStream.ToArray())))
                            {
                                // requestedSize is the size shown in the document; bitmapSize is
                                // the pixel size stored. They differ so the stored picture can be
                                // sharper than its displayed size.
                                ImageSize requestedSize = GetSizeFromImageData(imageData, image.Size);
                                SDrawing.Size bitmapSize = CalculateBitmapSize(requestedSize, image.Size);
                                Stream imageDataStream;
                                PartTypeInfo partTypeInfo;
                                // When the stored size equals the source size, the original bytes
                                // are embedded as they are, and the part type comes from the url's
                                // extension. In this case property 274 below is not read and the
                                // image is not turned.
                                if (bitmapSize == image.Size)
                                {
                                    imageDataStream = sourceStream;
                                    imageDataStream.Position = 0;
                                    partTypeInfo = GetPartTypeInfo(extension);
                                }
                                else
                                {
                                    // The turn is chosen from the first byte of property 274's
                                    // value: 6 gives a quarter turn clockwise, 8 three quarters, 3
                                    // a half turn, and anything else none.
                                    if (image.PropertyIdList.Contains(274))
                                    {
                                        int orientationValue = image.GetPropertyItem(274).Value[0];
                                        RotateFlipType rotateFlipType;
                                        switch (orientationValue)
                                        {
                                            case 6:
                                                rotateFlipType = RotateFlipType.Rotate90FlipNone;
                                                break;
                                            case 8:
                                                rotateFlipType = RotateFlipType.Rotate270FlipNone;
                                                break;
                                            case 3:
                                                rotateFlipType = RotateFlipType.Rotate180FlipNone;
                                                break;
                                            default:
                                                rotateFlipType = RotateFlipType.RotateNoneFlipNone;
                                                break;
                                        }
                                        if (rotateFlipType != RotateFlipType.RotateNoneFlipNone)
                                        {
                                            image.RotateFlip(rotateFlipType);
                                            // A quarter turn swaps width and height, so both sizes
                                            // are worked out again from the turned image.
                                            requestedSize = GetSizeFromImageData(imageData, image.Size);
                                            // The stored size is worked out again as well, so
                                            // ResizeImage gets a target that matches the turned
                                            // image.
                                            bitmapSize = CalculateBitmapSize(requestedSize, image.Size);
                                        }
                                    }
                                    // ResizeImage returns a new stream and picks the part type
                                    // from the format it encodes to, which may not match the url's
                                    // extension.
                                    imageDataStream = ResizeImage(image, bitmapSize, extension, out partTypeInfo);
                                }

                                using (imageDataStream)
                                {
                                    // The image bytes are added to the part that owns the element,
                                    // and that part's relationship id becomes the Embed reference
                                    // of the drawing.
                                    ImagePart imagePart = part.AddImagePart(partTypeInfo);
                                    imageDataStream.Position = 0;
                                    imagePart.FeedData(imageDataStream);
                                    string text = part.GetIdOfPart(imagePart);

                                    Drawing drawing = AddWordDrawing(text, fileName, requestedSize);
                                    // Every Text child of the run is removed, so any other text
                                    // sharing the run with the placeholder goes too.
                                    run.RemoveAllChildren<Text>();
                                    run.AppendChild(drawing);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an inline picture whose displayed size is the requested size, treated as pixels.
        /// At 9525 EMUs per pixel, a width of 200 becomes 1,905,000 EMUs; the cast truncates any
        /// fraction.
        /// </summary>
        private static DocumentFormat.OpenXml.Wordprocessing.Drawing AddWordDrawing(string imageId, string fileName, ImageSize requestedSize)
        {
            const int emusPerPixel = 9525;
            int imageWidthEmus = (int)(requestedSize.Width.Value * emusPerPixel);
            int imageHeightEmus = (int)(requestedSize.Height.Value * emusPerPixel);
            // The same EMU values are written to the inline extent and to the shape's transform,
            // so the frame and the picture inside it have one size.
            DW.Inline inline = new DW.Inline(new DW.Extent
            {
                Cx = imageWidthEmus,
                Cy = imageHeightEmus
            }, new DW.EffectExtent
            {
                LeftEdge = 0L,
                TopEdge = 0L,
                RightEdge = 0L,
                BottomEdge = 0L
            }, new DW.DocProperties
            {
                Id = 1U,
                Name = $"Picture {1}"
            }, new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks
            {
                NoChangeAspect = true
            }), new A.Graphic(new A.GraphicData(new PIC.Picture(new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties
            {
                Id = 1U,
                Name = fileName
            }, new PIC.NonVisualPictureDrawingProperties(new A.PictureLocks
            {
                NoChangeAspect = true,
                NoChangeArrowheads = true
            })), new PIC.BlipFill(new A.Blip(new A.BlipExtensionList(new A.BlipExtension(new A14.UseLocalDpi
            {
                Val = false
            })
            {
                Uri = "{28A0092B-C50C-407E-A947-70E740481C1C}"
            }))
            {
                // Embed must hold the relationship id returned by GetIdOfPart for the part that
                // received the image data.
                Embed = imageId,
                CompressionState = A.BlipCompressionValues.None
            }, new A.Stretch(new A.FillRectangle())), new PIC.ShapeProperties(new A.Transform2D(new A.Offset
            {
                X = 0L,
                Y = 0L
            }, new A.Extents
            {
                Cx = imageWidthEmus,
                Cy = imageHeightEmus
            }), new A.PresetGeometry(new A.AdjustValueList())
            {
                Preset = A.ShapeTypeValues.Rectangle
            })
            {
                BlackWhiteMode = A.BlackWhiteModeValues.Auto
            }))
            {
                Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture"
            }))
            {
                DistanceFromTop = 0U,
                DistanceFromBottom = 0U,
                DistanceFromLeft = 0U,
                DistanceFromRight = 0U
            };
            return new DocumentFormat.OpenXml.Wordprocessing.Drawing(inline);
        }

        /// <summary>
        /// Turns the image url into a server-relative path, resolves "." and ".." segments, then
        /// checks the extension and that the path lies under the current web before loading.
        /// </summary>
        private Stream GetImageData(ExecutionContext executionContext, string imageFilePath)
        {
            FileDataProvider fileDataProvider = new FileDataProvider(executionContext.AppPrincialContext);
            string relativeUrl = imageFilePath;
            if (!zenririx.SPApps.Common.ServerUtilities.Urls.UrlsHelper.IsServerRelativeUrl(relativeUrl))
            {
                relativeUrl = UrlUtility.GetRelativeUrl(imageFilePath);
            }
            // Resolving first means the prefix test below sees the final path. For example,
            // "/sites/a/lib/../x.png" becomes "/sites/a/x.png".
            relativeUrl = NormalizeServerRelativePath(relativeUrl);
            // A path with no extension, or any extension outside the six listed in
            // IsSupportedImageFormat, throws here.
            if (!IsSupportedImageFormat(relativeUrl))
            {
                throw new Exception(@"Unsupported image format.");
            }

            string webUrl = UrlUtility.GetRelativeUrl(executionContext.WebUrl);
            // The trailing slash makes the test match whole segments. A web at "/sites/a" gives
            // "/sites/a/", which "/sites/ab/x.png" does not start with.
            string webPrefix = webUrl.TrimEnd('/') + "/";
            if (!relativeUrl.StartsWith(webPrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception(@"External images are not supported.");
            }
            try
            {
                return fileDataProvider.LoadFileStream(relativeUrl);
            }
            catch (Exception exc)
            {
                // Any load failure is rethrown with the url as given, with the original exception
                // kept as the inner one.
                throw new Exception("Could not load file data: " + imageFilePath + ".", exc);
            }
        }

        /// <summary>
        /// Maps the url's extension to a part type for embedding original bytes. A null or unknown
        /// extension falls back to Png.
        /// </summary>
        private PartTypeInfo GetPartTypeInfo(string extension)
        {
            switch ((extension ?? string.Empty).ToLower())
            {
                case ".png":
                    return ImagePartType.Png;
                case ".jpg":
                case ".jpeg":
                    return ImagePartType.Jpeg;
                case ".gif":
                    return ImagePartType.Gif;
                case ".bmp":
                    return ImagePartType.Bmp;
                case ".svg":
                    return ImagePartType.Svg;
                default:
                    return ImagePartType.Png;
            }
        }

        /// <summary>
        /// Splits on '/', drops "." segments, and lets ".." remove the previous segment. The first
        /// segment is never removed, so for a path starting with '/' the leading empty segment
        /// stays: "/../a" becomes "/a".
        /// </summary>
        private static string NormalizeServerRelativePath(string path)
        {
            var segments = new List<string>();
            foreach (string segment in path.Split('/'))
            {
                if (segment == "..")
                {
                    if (segments.Count > 1)
                    {
                        segments.RemoveAt(segments.Count - 1);
                    }
                }
                else if (segment != ".")
                {
                    segments.Add(segment);
                }
            }
            return string.Join("/", segments);
        }

        private bool IsSupportedImageFormat(string url)
        {
            string extension = Path.GetExtension(url);
            // The extension is compared ignoring case, so ".PNG" passes.
            return new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".svg" }.Any(supported => string.Equals(supported, extension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Picks the displayed size in a fixed order, and only the first rule that applies is used.
        /// Both width and height are taken as given, even if they change the aspect. A width alone
        /// gets a height from the source aspect: width 200 on an 800x600 image gives height 150. A
        /// height alone works the same way the other way round. With max bounds, the image is
        /// fitted inside them. With nothing set, the longer side is capped at 1024. Minimum sizes
        /// are applied after that.
        /// </summary>
        private static ImageSize GetSizeFromImageData(ImageData imageData, SDrawing.Size imageSize)
        {
            double width;
            double height;
            // Comparisons on null values are false, so an unset or unparsed width or height counts
            // as not given.
            if (imageData.Width > 0 && imageData.Height > 0)
            {
                width = imageData.Width.Value;
                height = imageData.Height.Value;
            }
            else if (imageData.Width > 0)
            {
                width = imageData.Width.Value;
                // A zero source side would divide by zero, so the other side is used as-is
                // instead, giving a square.
                height = (imageSize.Width > 0) ? (imageSize.Height * width / imageSize.Width) : width;
            }
            else if (imageData.Height > 0)
            {
                height = imageData.Height.Value;
                width = (imageSize.Height > 0) ? (imageSize.Width * height / imageSize.Height) : height;
            }
            else if (imageData.Maxwidth > 0 || imageData.Maxheight > 0)
            {
                // An unset bound becomes float.MaxValue, so only the given bound can shrink the
                // image. For example, maxwidth 500 on a 2000x1000 image gives 500x250.
                SDrawing.SizeF maxSize = new SDrawing.SizeF((imageData.Maxwidth > 0) ? ((float)imageData.Maxwidth.Value) : float.MaxValue, (imageData.Maxheight > 0) ? ((float)imageData.Maxheight.Value) : float.MaxValue);
                SDrawing.Size size = CalculateMaximumSize(imageSize, maxSize);
                width = size.Width;
                height = size.Height;
            }
            else
            {
                // A 2048x1024 image gives 1024x512, and a 1000x3000 image gives about 341.3x1024.
                // A square image over 1024 falls into the second branch.
                if (imageSize.Width > imageSize.Height && imageSize.Width > 1024)
                {
                    width = 1024.0;
                    height = 1024.0 * imageSize.Height / imageSize.Width;
                }
                else if (imageSize.Height >= imageSize.Width && imageSize.Height > 1024)
                {
                    height = 1024.0;
                    width = 1024.0 * imageSize.Width / imageSize.Height;
                }
                else
                {
                    width = imageSize.Width;
                    height = imageSize.Height;
                }
            }

            // The minimums only enlarge, and they keep the aspect of the size chosen above. Width
            // 100 with minwidth 150 gives ratio 1.5, so a height of 80 becomes 120. The width > 0
            // test prevents dividing by zero.
            if (imageData.Minwidth > 0 && width < imageData.Minwidth.Value && width > 0.0)
            {
                double ratio = imageData.Minwidth.Value / width;
                width = imageData.Minwidth.Value;
                height *= ratio;
            }

            // Runs after the width check, so a minheight enlargement can push width past any
            // maxwidth used above.
            if (imageData.Minheight > 0 && height < imageData.Minheight.Value && height > 0.0)
            {
                double ratio2 = imageData.Minheight.Value / height;
                height = imageData.Minheight.Value;
                width *= ratio2;
            }
            return new ImageSize
            {
                Width = width,
                Height = height
            };
        }

        /// <summary>
        /// Aims for a bitmap maximumProportion times the displayed size, but no larger than the
        /// source and no longer than maximumSide on its longest side. The result is then raised
        /// back to at least the displayed size, and each side is rounded to a whole number of at
        /// least 1.
        /// </summary>
        private static SDrawing.Size CalculateBitmapSize(ImageSize requestedSize, SDrawing.Size originalSize, double maximumProportion = 2.0, int maximumSide = 2400)
        {
            double width = requestedSize.Width ?? 0.0;
            double height = requestedSize.Height ?? 0.0;
            if (width <= 0.0)
            {
                width = originalSize.Width;
            }
            if (height <= 0.0)
            {
                height = originalSize.Height;
            }
            double bitmapWidth = width * maximumProportion;
            double bitmapHeight = height * maximumProportion;
            // Shrinks both sides by one factor, so the aspect holds. For example, display 800x600
            // from a 1000x750 source gives 1600x1200, scaled by min(0.625, 0.625) to 1000x750.
            // That equals the source, so the caller embeds the original bytes.
            if (originalSize.Width > 0 && originalSize.Height > 0 && (bitmapWidth > originalSize.Width || bitmapHeight > originalSize.Height))
            {
                double scale = Math.Min((double)originalSize.Width / bitmapWidth, (double)originalSize.Height / bitmapHeight);
                bitmapWidth *= scale;
                bitmapHeight *= scale;
            }
            if (maximumSide > 0)
            {
                double largestSide = Math.Max(bitmapWidth, bitmapHeight);
                if (largestSide > (double)maximumSide)
                {
                    double sideScale = (double)maximumSide / largestSide;
                    bitmapWidth *= sideScale;
                    bitmapHeight *= sideScale;
                }
            }
            // Applied last, so a display size larger than the source makes the bitmap larger than
            // the source, and the image is scaled up.
            if (bitmapWidth < width)
            {
                bitmapWidth = width;
            }
            if (bitmapHeight < height)
            {
                bitmapHeight = height;
            }
            int resultWidth = Math.Max(1, (int)Math.Round(bitmapWidth));
            int resultHeight = Math.Max(1, (int)Math.Round(bitmapHeight));
            return new SDrawing.Size(resultWidth, resultHeight);
        }

        /// <summary>
        /// Fits the size inside maxSize, width first, then height, each step keeping the aspect.
        /// Both steps scale down only. Size.Ceiling rounds fractions up, so a side of 249.2 becomes
        /// 250.
        /// </summary>
        private static SDrawing.Size CalculateMaximumSize(SDrawing.Size originalSize, SDrawing.SizeF maxSize)
        {
            double width = originalSize.Width;
            double height = originalSize.Height;
            if (maxSize.Width > 0f && width > (double)maxSize.Width)
            {
                double widthRatio = (double)maxSize.Width / width;
                width = (double)maxSize.Width;
                height *= widthRatio;
            }
            if (maxSize.Height > 0f && height > (double)maxSize.Height)
            {
                double heightRatio = (double)maxSize.Height / height;
                height = (double)maxSize.Height;
                width *= heightRatio;
            }
            return SDrawing.Size.Ceiling(new SDrawing.SizeF((float)width, (float)height));
        }

        /// <summary>
        /// Draws the image at targetSize and encodes it to a new stream. PNG, GIF and BMP sources
        /// are saved as PNG; any other extension, SVG included, is saved as JPEG at quality 92.
        /// partTypeInfo reports which.
        /// </summary>
        private static MemoryStream ResizeImage(SDrawing.Image sourceImage, SDrawing.Size targetSize, string extension, out PartTypeInfo partTypeInfo)
        {
            // A zero resolution would be rejected by SetResolution, so 96 is used in its place.
            float horizontalResolution = (sourceImage.HorizontalResolution > 0f) ? sourceImage.HorizontalResolution : 96f;
            float verticalResolution = (sourceImage.VerticalResolution > 0f) ? sourceImage.VerticalResolution : 96f;

            SDrawing.Image source = sourceImage;
            Bitmap intermediate = null;
            int sourceWidth = sourceImage.Width;
            int sourceHeight = sourceImage.Height;

            try
            {
                // Halves the image step by step while either side is more than twice the target,
                // never going below the target. For example, 4000x3000 to 600x450 passes 2000x1500
                // and 1000x750, then draws the final size from 1000x750.
                while (sourceWidth > targetSize.Width * 2 || sourceHeight > targetSize.Height * 2)
                {
                    int nextWidth = Math.Max(sourceWidth / 2, targetSize.Width);
                    int nextHeight = Math.Max(sourceHeight / 2, targetSize.Height);

                    Bitmap nextBitmap = new Bitmap(nextWidth, nextHeight, PixelFormat.Format32bppArgb);
                    nextBitmap.SetResolution(horizontalResolution, verticalResolution);
                    DrawResizedImage(source, nextBitmap, sourceWidth, sourceHeight, nextWidth, nextHeight);

                    // Each step reads from the previous intermediate, so that one is disposed only
                    // after the next bitmap is drawn. The source image given by the caller is
                    // never disposed here.
                    if (intermediate != null)
                    {
                        intermediate.Dispose();
                    }

                    intermediate = nextBitmap;
                    source = nextBitmap;
                    sourceWidth = nextWidth;
                    sourceHeight = nextHeight;
                }

                Bitmap target = new Bitmap(targetSize.Width, targetSize.Height, PixelFormat.Format32bppArgb);
                try
                {
                    target.SetResolution(horizontalResolution, verticalResolution);
                    DrawResizedImage(source, target, sourceWidth, sourceHeight, targetSize.Width, targetSize.Height);

                    MemoryStream stream = new MemoryStream();
                    string normalizedExtension = (extension ?? string.Empty).ToLowerInvariant();
                    if (normalizedExtension == ".png" || normalizedExtension == ".gif" || normalizedExtension == ".bmp")
                    {
                        target.Save(stream, ImageFormat.Png);
                        partTypeInfo = ImagePartType.Png;
                    }
                    else
                    {
                        // First throws if no JPEG encoder is installed on the machine.
                        ImageCodecInfo encoder = ImageCodecInfo.GetImageEncoders().First(info => info.FormatID == ImageFormat.Jpeg.Guid);
                        EncoderParameters encoderParameters = new EncoderParameters(1);
                        encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 92L);
                        target.Save(stream, encoder, encoderParameters);
                        partTypeInfo = ImagePartType.Jpeg;
                    }

                    stream.Position = 0;
                    return stream;
                }
                finally
                {
                    // Disposing the bitmap after saving is fine, since the encoded bytes are
                    // already in stream; the caller owns stream and disposes it after embedding.
                    target.Dispose();
                }
            }
            finally
            {
                if (intermediate != null)
                {
                    intermediate.Dispose();
                }
            }
        }

        private static void DrawResizedImage(SDrawing.Image source, Bitmap target, int srcW, int srcH, int destW, int destH)
        {
            using (Graphics graphics = Graphics.FromImage(target))
            {
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                ImageAttributes imageAttributes = new ImageAttributes();
                try
                {
                    // With the TileFlipXY wrap mode, pixels sampled past the source edges mirror
                    // the edge, so the high-quality filters do not blend in the surrounding
                    // background at the borders.
                    imageAttributes.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    // Draws the srcW by srcH area from the top-left of source into the full
                    // target, so both sizes must match the bitmaps passed in.
                    graphics.DrawImage(source, new SDrawing.Rectangle(0, 0, destW, destH), 0, 0, srcW, srcH, GraphicsUnit.Pixel, imageAttributes);
                }
                finally
                {
                    imageAttributes.Dispose();
                }
            }
        }

        private double? GetDoubleValue(object value)
        {
            // Parses the value's text with the current culture. A null value or text that does not
            // parse returns null instead of throwing.
            if (double.TryParse(value?.ToString(), out var result))
            {
                return result;
            }
            return default(double?);
        }
    }
}
