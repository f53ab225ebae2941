/*
 * Replaces image tags with pictures in an Excel worksheet in two passes. PrepareData swaps each
 * matched tag's list value for a numbered placeholder and records its ImageData on the instance.
 * PostProcess later finds each placeholder cell, strips the placeholder and adds the picture.
 * Image bytes are cached per resolved URL. Unless PlaceOverCell is true, a picture resizes the
 * cell's column and row and is queued in InCellPictures rather than drawn; otherwise it floats
 * over the cell at a pixel offset, a path ExcelHtmlProcessor also uses through
 * TryAddPictureToCell.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Image;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public class ExcelImageProcessor : BaseExcelProcessor
    {
        private const string ImagePlaceholderPrefix = "SKB_IMAGE_";
        private int _imageDataSequence;
        private Dictionary<string, ImageData> _imageDataValues = new Dictionary<string, ImageData>();
        /// <summary>
        /// Keyed by the resolved server-relative URL, so an image used in several cells is fetched
        /// once per instance.
        /// </summary>
        private Dictionary<string, byte[]> _imageBytesByUrl = new Dictionary<string, byte[]>();
        private readonly List<ExcelInCellPicture> _inCellPictures = new List<ExcelInCellPicture>();
        private static readonly string[] ExcludedImageExtensions = new string[] { ".eps" };

        public List<ExcelInCellPicture> InCellPictures
        {
            get { return _inCellPictures; }
        }

        public ExcelImageProcessor()
            : base(SupportedTags.Image)
        {
        }

        /// <summary>
        /// Works like the HTML processor: a new list holds the same entry objects, and nested
        /// mappings are prepared in place. A matched tag whose image data has no URL gets an empty
        /// string, so its cell ends up blank. A matched tag whose value isn't a list is left as it
        /// is.
        /// </summary>
        public override DocXEvaluationResultMapping PrepareData(DocXEvaluationResultMapping data)
        {
            var processedData = new DocXEvaluationResultMapping
            {
                EvaluatedResults = new List<DocxEvaluatedResults>(data.EvaluatedResults)
            };

            var tagNameText = GetTagNameString();

            for (var index = 0; index < data.EvaluatedResults.Count; index++)
            {
                var evaluationResult = data.EvaluatedResults[index];
                if (evaluationResult.Tag.StartsWith(tagNameText, StringComparison.OrdinalIgnoreCase))
                {
                    var tagValue = evaluationResult.TagValue as List<object>;
                    if (tagValue != null)
                    {
                        var imageData = ImagePlaceholderProvider.CreateImageData(tagValue);
                        var placeholder = string.Empty;
                        if (!string.IsNullOrEmpty(imageData.Url))
                        {
                            placeholder = string.Format("{0}{1}",
                                ImagePlaceholderPrefix, ++_imageDataSequence);
                            _imageDataValues.Add(placeholder, imageData);
                        }

                        processedData.EvaluatedResults[index].TagValue = placeholder;
                    }
                }
                else if (evaluationResult.TagValue is List<object>)
                {
                    foreach (var item in (List<object>)evaluationResult.TagValue)
                    {
                        if (item is DocXEvaluationResultMapping)
                        {
                            PrepareData(item as DocXEvaluationResultMapping);
                        }
                    }
                }
            }

            return processedData;
        }

        public override bool CanPostProcess()
        {
            return true;
        }

        public override void PostProcess(ExecutionContext executionContext, IXLWorksheet worksheet)
        {
            // Longest keys go first so that SKB_IMAGE_1 never cuts into SKB_IMAGE_12. Replace
            // strips every occurrence, which ends the search loop for that cell. A load failure
            // from AddPictureToCell propagates out of here.
            foreach (var item in _imageDataValues.OrderByDescending(p => p.Key.Length))
            {
                var cell = worksheet.Search(item.Key).FirstOrDefault();
                while (cell != null)
                {
                    var cellValue = cell.GetString();
                    cell.Value = cellValue.Replace(item.Key, string.Empty);
                    AddPictureToCell(executionContext, cell, item.Value, 0);
                    cell = worksheet.Search(item.Key).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Returns the placed width in pixels, or 0 when the image is skipped for its extension.
        /// </summary>
        public int AddPictureToCell(ExecutionContext executionContext, IXLCell cell, ImageData imageData, int offsetX)
        {
            var imageBytes = GetImageBytes(executionContext, imageData.Url);
            if (imageBytes == null)
            {
                return 0;
            }

            if (imageData.PlaceOverCell != true)
            {
                return ResizeColumnToImage(cell, imageData, imageBytes);
            }

            using (var imageStream = new MemoryStream(imageBytes))
            {
                var picture = cell.Worksheet.AddPicture(imageStream, GeneratePictureName());
                picture.MoveTo(cell, offsetX, 0);
                var displaySize = ImagePlaceholderProvider.GetDisplaySize(imageData, picture.OriginalWidth, picture.OriginalHeight);
                // The size comes from the picture's own pixel size and the requested width and
                // height; both values are rounded and kept at least 1 pixel.
                picture.WithSize(Math.Max(1, (int)Math.Round(displaySize.Width.Value)), Math.Max(1, (int)Math.Round(displaySize.Height.Value)));
                return picture.Width;
            }
        }

        /// <summary>
        /// Any failure is swallowed and reported as 0, which callers read as no picture placed.
        /// </summary>
        public int TryAddPictureToCell(ExecutionContext executionContext, IXLCell cell, ImageData imageData, int offsetX)
        {
            try
            {
                return AddPictureToCell(executionContext, cell, imageData, offsetX);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Excluded extensions return null before the cache or the file store is touched. A load
        /// failure is rethrown with the original URL in its message, and nothing is cached for it.
        /// </summary>
        private byte[] GetImageBytes(ExecutionContext executionContext, string imageUrl)
        {
            var serverRelativeImageUrl = ImagePlaceholderProvider.ResolveImageServerRelativeUrl(
                executionContext,
                imageUrl,
                ImagePlaceholderProvider.SupportedImageExtensions);
            var imageExtension = Path.GetExtension(serverRelativeImageUrl);
            if (ExcludedImageExtensions.Any(e => e.Equals(imageExtension, StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }

            if (_imageBytesByUrl.TryGetValue(serverRelativeImageUrl, out var cachedImageBytes))
            {
                return cachedImageBytes;
            }

            try
            {
                using (var imageStream = new FileDataProvider(executionContext.AppPrincialContext).LoadFileStream(serverRelativeImageUrl))
                using (var memoryStream = new MemoryStream())
                {
                    imageStream.CopyTo(memoryStream);
                    var imageBytes = memoryStream.ToArray();
                    _imageBytesByUrl.Add(serverRelativeImageUrl, imageBytes);
                    return imageBytes;
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Image {imageUrl} could not be loaded!", ex);
            }
        }

        /// <summary>
        /// Reads the pixel size through System.Drawing. The column width and row height change only
        /// when an explicit width or height was requested. The picture is then recorded with its
        /// sheet name, cell address, bytes and the lower-cased extension of the original URL; this
        /// class does not draw it.
        /// </summary>
        private int ResizeColumnToImage(IXLCell cell, ImageData imageData, byte[] imageBytes)
        {
            using (var imageStream = new MemoryStream(imageBytes))
            using (var image = Image.FromStream(imageStream))
            {
                var displaySize = ImagePlaceholderProvider.GetDisplaySize(imageData, image.Width, image.Height);
                var newWidth = Math.Max(1, (int)Math.Round(displaySize.Width.Value));
                if (imageData.Width > 0 || imageData.Height > 0)
                {
                    cell.WorksheetColumn().Width = ConvertPixelsToCharactersCount(newWidth);
                    cell.WorksheetRow().Height = ConvertPixelsToPoints(Math.Max(1, (int)Math.Round(displaySize.Height.Value)));
                }

                InCellPictures.Add(new ExcelInCellPicture
                {
                    WorksheetName = cell.Worksheet.Name,
                    CellAddress = cell.Address.ToString(),
                    ImageBytes = imageBytes,
                    Extension = Path.GetExtension(imageData.Url).ToLowerInvariant()
                });
                return newWidth;
            }
        }

        /// <summary>
        /// Converts pixels to column width units rounded to two decimals. 100 px gives (95 / 7) *
        /// 100 + 0.5 = 1357.64, truncated to 1357, so 13.57. Widths of 5 px or less clamp to 0.
        /// </summary>
        private static double ConvertPixelsToCharactersCount(double width)
        {
            var excelWidth = (width - 5) / 7 * 100.0 + 0.5;
            return Math.Max(0, Math.Truncate(excelWidth) / 100.0);
        }

        private static double ConvertPixelsToPoints(double pixels)
        {
            // 96 pixels equal 72 points, so 40 px becomes 30 points.
            return pixels * 72 / 96;
        }

        private string GeneratePictureName()
        {
            // Eight hex characters of a new GUID give each picture its own name, which makes a
            // repeated name within a sheet unlikely.
            return "image_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }

    /// <summary>
    /// Describes a picture meant to sit inside a cell rather than float over it, identified by
    /// sheet name and cell address.
    /// </summary>
    public class ExcelInCellPicture
    {
        public string WorksheetName { get; set; }
        public string CellAddress { get; set; }
        public byte[] ImageBytes { get; set; }
        public string Extension { get; set; }
    }
}
