using Microsoft.SharePoint.Client;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.Enums;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf
{
    public abstract class BaseInsertImageToPdfAction<T>: ListItemAction where T: BaseInsertImageToPdfExpressionsResult, new()
    {
        private readonly int _dpi = 96;

        private BaseInsertImageToPdfActionData _actionData;
        

        public BaseInsertImageToPdfAction(BaseInsertImageToPdfActionData actionData, ExecuteActionsRunnerData runnerData): base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected abstract Task<ImageData> GetImageDataAsync(T expressionResults);

        private int GetDpi()
        {
            return _dpi;
        }

        protected BaseInsertImageToPdfActionData ActionData
        {
            get { return _actionData; }
            set { _actionData = value; }
        }

        /// <summary>
        /// The file of the source list item is the pdf the image is inserted into.
        /// </summary>
        /// <param name="sourceListItem"></param>
        /// <param name="expressionsResult"></param>
        /// <returns></returns>
        protected async Task ExecuteInsertImageAsync(ListItem sourceListItem, T expressionsResult)
        {
            if (sourceListItem.File != null)
            {
                var file = sourceListItem.File;
                // The stream content is only available after the ExecuteQueryRetryAsync below.
                // Loading the file there also fills CheckOutType for the check-out test.
                var fileContent = file.OpenBinaryStream();

                ExecutionContext.AppPrincialContext.Load(file);
                await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();

                var filepdfStream = await GetInsertDataAsync(expressionsResult);
                var checkedOutHere = false;

                try
                {
                    try
                    {
                        // Checks the file out only if nobody holds it, so an existing check-out is
                        // reused rather than requested again.
                        if (file.CheckOutType == CheckOutType.None)
                        {
                            file.CheckOut();
                            checkedOutHere = true;
                        }

                        using (var ms = new MemoryStream())
                        {
                            fileContent.Value.CopyTo(ms);
                            // InsertImageToPdf always leaves ms at position 0, so the SaveBinary
                            // below reads the full result.
                            filepdfStream.PDFFileStream = ms;

                            InsertImageToPdf(filepdfStream, expressionsResult);

                            FileSaveBinaryInformation fileInformation = new FileSaveBinaryInformation()
                            {
                                ContentStream = ms
                            };

                            file.SaveBinary(fileInformation);
                            file.CheckIn(string.Empty, CheckinType.OverwriteCheckIn);
                            await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();
                        }

                        SetActionOutput(sourceListItem.Id, file);
                    }
                    catch (Exception ex)
                    {
                        // On any failure a check-out taken by this action is undone, so the item is not left locked.
                        // The bitmap is still disposed in the finally block.
                        if (checkedOutHere)
                        {
                            file.UndoCheckOut();
                            await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();
                        }
                        throw ex;
                    }
                }
                finally
                {
                    // The bitmap belongs to this action once GetImageDataAsync returns it, so it
                    // is disposed here on success or failure.
                    if (filepdfStream.ImageData.Image != null)
                    {
                        filepdfStream.ImageData.Image.Dispose();
                    }
                }
            }
            else
            {
                throw new Exception("Sourcelist item should have a file.");
            }

        }


 

        /// <summary>
        /// Each key is read with the dictionary indexer, so a missing key throws. Values that do
        /// not parse keep their defaults: page 1 and offsets 0.
        /// </summary>
        protected virtual T GetExpressionResults(Dictionary<string, ExpressionEvaluationResult> values)
        {
            var results = new T()
            {
                TargetPage = values[ActionOutputFields.TARGET_PAGE].EvaluationResult?.ToString(),
                PageNumber = 1,
                HorizontalAlign = values[ActionOutputFields.HORIZONTAL_ALIGN].EvaluationResult?.ToString(),
                VerticalAlign = values[ActionOutputFields.VERTICAL_ALIGN].EvaluationResult?.ToString(),
                HorizontalOffset = 0,
                VerticalOffset = 0,
            };

            if (int.TryParse(values[ActionOutputFields.TARGET_PAGER_NUMBER].EvaluationResult?.ToString(), out var number))
            {
                results.PageNumber = number;
            }

            if (int.TryParse(values[ActionOutputFields.VOFFSET].EvaluationResult?.ToString(), out var voffset))
            {
                results.VerticalOffset = voffset;
            }
            if (int.TryParse(values[ActionOutputFields.HOFFSETT].EvaluationResult?.ToString(), out var hoffset))
            {
                results.HorizontalOffset = hoffset;
            }

            return results;

        }


        protected virtual async Task<InserImageData> GetInsertDataAsync( T expressionsResult)
        {
            var imageData = await GetImageDataAsync(expressionsResult);


            // Width and Height of 0 mean the image's own pixel size is used when drawing.
            var insertData = new InserImageData()
            {
                PDFFileStream = null,
                ImageData = imageData,
                Xalign = ((BaseInsertImageToPdfExpressionsResult)expressionsResult).HorizontalAlign,
                Yalign = ((BaseInsertImageToPdfExpressionsResult)expressionsResult).VerticalAlign,
                Xoffset = ((BaseInsertImageToPdfExpressionsResult)expressionsResult).HorizontalOffset,
                Yoffset = ((BaseInsertImageToPdfExpressionsResult)expressionsResult).VerticalOffset,
                Width = 0,
                Height = 0,
                TargetPage = GetEnumFromExpression(((BaseInsertImageToPdfExpressionsResult)expressionsResult).TargetPage, TargetPage.First),
                PageNumber = ((BaseInsertImageToPdfExpressionsResult)expressionsResult).PageNumber

            };
            return insertData;
                        
        }

        protected virtual ImageFormat GetImageFormat()
        {
            return ImageFormat.Png;
        }

        /// <summary>
        /// Loads only File and Id, which is what ExecuteInsertImageAsync and SetActionOutput read.
        /// </summary>
        protected async Task<ListItem> LoadItemFileAsync(List list, int itemId)
        {
            var fileItem = list.GetItemById(itemId);
            ExecutionContext.AppPrincialContext.Load(fileItem, i => i.File, i => i.Id);
            await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();
            return fileItem;
        }




        private void InsertImageToPdf(InserImageData data, T expressionsResult)
        {
            if (data.ImageData.Image != null)
            {
                // Reads each target page's Rotate value, sets it to 0 and rewrites the stream, so
                // the drawing below works on an unrotated page. The returned map (page number to
                // degrees) is used later to put the rotations back.
                var mediaBox = GetPageMediaBoxes(data, null);

                using (PdfDocument pdfDocument = PdfReader.Open(data.PDFFileStream, PdfDocumentOpenMode.Modify))
                {
                    

                    // Pages are numbered from 1, hence the pageNumber - 1 index.
                    foreach (var pageNumber in GetTargetPages(data.TargetPage, data.PageNumber, pdfDocument.PageCount))
                    {

                        PdfPage page = pdfDocument.Pages[pageNumber - 1];
                        var pageWidthPt = page.Width.Point;
                        var pageHeightPt = page.Height.Point;
                        var imageWidthPt = data.Width > 0 ? data.Width : data.ImageData.Image.Width;
                        var imageHeightPt = data.Height > 0 ? data.Height : data.ImageData.Image.Height;
                        // Width and height are each capped at the page size on their own. For
                        // example, a 1000x200 px image is 750x150 pt, and on a 595 pt wide page it
                        // is drawn 595x150.
                        var imageWidthPtScaled = ConvertPixelToPoint(imageWidthPt) > pageWidthPt ? pageWidthPt : ConvertPixelToPoint(imageWidthPt);
                        var imageHeightPtScaled = ConvertPixelToPoint(imageHeightPt) > pageHeightPt ? pageHeightPt : ConvertPixelToPoint(imageHeightPt);
                        var xOffsetPt = ConvertPixelToPoint(data.Xoffset);
                        var yOffsetPt = ConvertPixelToPoint(data.Yoffset);
                        var xAlign = data.Xalign;
                        var yAlign = data.Yalign;
                        //Save the rotation while try to decode it from align and offsets, will set them back after inserting the image (for all pages in the pdf)
                        var pageRotation = mediaBox[pageNumber];
                        var targetCoordinates = GetTargetCoordinates(pageWidthPt, pageHeightPt, imageWidthPtScaled, imageHeightPtScaled, xOffsetPt, yOffsetPt, xAlign, yAlign, pageRotation);
                        var calculatedWidth = imageWidthPtScaled;
                        var calculatedHeight = imageHeightPtScaled;

                        using (XGraphics graphics = XGraphics.FromPdfPage(page))
                        {
                            using (var ms = new MemoryStream())
                            {
                                // The bitmap is encoded again for each page in
                                // ImageData.ImageFormat, because XImage is created from an encoded
                                // stream.
                                data.ImageData.Image.Save(ms, data.ImageData.ImageFormat);
                                ms.Position = 0;

                                using (var image = XImage.FromStream(ms))
                                {
                                    //Align the image correctly according to the rotation stored in the page.
                                    graphics.Save();
                                    // Rotates by the opposite of the page's saved rotation around
                                    // the image centre. When the viewer applies the restored
                                    // Rotate, the image then appears upright in the chosen corner.
                                    var rotateX = calculatedWidth / 2.0 + targetCoordinates.x;
                                    var rotateY = calculatedHeight / 2.0 + targetCoordinates.y;
                                    graphics.TranslateTransform(rotateX, rotateY);
                                    graphics.RotateTransform(-pageRotation);
                                    graphics.TranslateTransform(-rotateX, -rotateY);

                                    graphics.DrawImage(image, new XRect(targetCoordinates.x, targetCoordinates.y, calculatedWidth, calculatedHeight));
                                    //Align effect ends, 
                                    graphics.Restore();
                                }




                            }

                        }


                    }


                    // The document was read from this same stream in Modify mode, so the stream is
                    // truncated before saving over it. closeStream: false keeps it open for the
                    // restore pass and the upload.
                    data.PDFFileStream.SetLength(0);
                    pdfDocument.Save(data.PDFFileStream, closeStream: false);
                    // Second pass restores the saved rotations. It uses the same target-page list
                    // as the first pass, so every key in mediaBox matches a page touched here.
                    GetPageMediaBoxes(data, mediaBox);
                }

            }
            else
            {
                // With no image the PDF is left unchanged, but the stream is rewound so SaveBinary
                // uploads the whole copy rather than nothing.
                data.PDFFileStream.Position = 0;
            }
        }

        /// <summary>
        /// Converts at a fixed 96 dpi: 96 px gives 72 pt and 200 px gives 150 pt.
        /// </summary>
        private double ConvertPixelToPoint(int x)
        {
            return x * 72.0 / GetDpi();
        }



        /// <summary>
        /// This is to get, set and revert the pdf page media box values. Pagenumber and mediabox value are returned in a dictionary.
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <param name="pageRotations"></param>
        /// <returns> Dictionary, <pagenumber, rotationValue> . In the dictionary value the rotation value is the MediaBox int value like 0, 90, 180, 270, 36, -90 etc. Only the value defining the rotation is returned not any actual mediadata box size values. </returns>
        private Dictionary<int, int> GetPageMediaBoxes(InserImageData data, Dictionary<int, int> pageRotations)
        {
            var mediaBox = new Dictionary<int, int>();
            data.PDFFileStream.Position = 0;
            using (PdfDocument pdfDocument = PdfReader.Open(data.PDFFileStream))
            {
                
                foreach (var pageNumber in GetTargetPages(data.TargetPage, data.PageNumber, pdfDocument.PageCount))
                {
                    PdfPage page = pdfDocument.Pages[pageNumber - 1];
                    mediaBox[pageNumber] = page.Rotate;
                    //We'll modificate the mediabox through pages media rotate settings which is in degrees
                    if (pageRotations != null && pageRotations.ContainsKey(pageNumber))
                    {
                        page.Rotate = pageRotations[pageNumber];
                    }

                    //This page rotation to 0 will just offset the image so wwe need to remove it.
                    else
                    {
                        page.Rotate = 0;
                    }
                }
                //Just to be sure always remove the stream content before saving the file.
                data.PDFFileStream.SetLength(0);
                pdfDocument.Save(data.PDFFileStream, closeStream: false);
            }
            data.PDFFileStream.Position = 0;
            return mediaBox;
        }



        /// <summary>
        /// Returns the target pages to operate on.
        /// </summary>
        /// <param name="targetPage"></param> TargetPage Enum
        /// <param name="customNumber"></param> In case target is custom, we'll return with this, otherwize this number is not taken account
        /// <param name="numberOfPages"></param> Total number of pages in the pdf.
        /// <returns></returns>
        private List<int> GetTargetPages(TargetPage targetPage, int customNumber, int numberOfPages)
        {

            var pages = new List<int>();

            switch (targetPage)
            {

                case TargetPage.First:

                    pages.Add(1);
                    break;
                case TargetPage.All:

                    pages = Enumerable.Range(1, numberOfPages).ToList();
                    break;
                case TargetPage.Last:

                    pages.Add(numberOfPages);
                    break;
                // A custom page number out of range is clamped. Values below 1 give the first page
                // and values above the count give the last page.
                case TargetPage.Custom:

                    if (customNumber >= 1 && customNumber <= numberOfPages)
                    {
                        pages.Add(customNumber);

                    }
                    //If the number type is negative or less than 1, we'll add the first page in any case. We could try to find the first paga like target.First but in case someone would left the page 0 or minus,
                    //this action is meant to be done in batches and first case is wanted to performed for the specific page, so just add the first page if some error occurs. 
                    else if(customNumber < 1)
                    {
                        pages.Add(1);
                    }
                    //Page number is over the number of pages so we'll add just the last one, like in the TargetPage.Last case.
                    else
                    {
                        pages.Add(numberOfPages);
                    }
                    break;
                // Any unknown target falls back to the first page.
                default:
                    pages.Add(1);
                    break;
            }

            return pages;

        }

        /// <summary>
        /// Returns the top-left corner in XGraphics space, where y grows downward. Offsets always
        /// push the image inward from the aligned edge. For example, page width 595, image 150,
        /// Right with offset 10 gives x = 595 - 150 - 10 = 435.
        /// </summary>
        private (double x, double y) GetTargetCoordinates(double pageWidth, double pageHeight, double imageWidth, double imageHeight, double xOffset, double yOffset, string xAlign, string yAlign, int coordinates)
        {
            // Normalize coordinates between 0 and 360 (no full circles).
            coordinates = coordinates % 360;
            var tempX = xAlign;
            var tempY = yAlign;

            //Switch align and offset values if needed.
            switch (coordinates)
            {
                //Switch align and offset values, when rotating 90 degress like: left -> bottom, right -> top etc.
                case 90:

                    xAlign = tempY == AlignType.Bottom ? AlignType.Right : tempY == AlignType.Top ? AlignType.Left : AlignType.Center;
                    yAlign = tempX == AlignType.Left ? AlignType.Bottom : tempX == AlignType.Right ? AlignType.Top : AlignType.Center;
                    break;
                //Switch align and offset values, when rotating 180 degress like: left -> right, right -> left etc.
                case 180:

                    xAlign = tempX == AlignType.Left ? AlignType.Right : tempX == AlignType.Right ? AlignType.Left : AlignType.Center;
                    yAlign = tempY == AlignType.Top ? AlignType.Bottom : tempY == AlignType.Bottom ? AlignType.Top : AlignType.Center;
                    break;
                //Switch align and offset values, when rotating 270 degress like: left -> top, right -> bottom etc.
                case 270:

                    xAlign = tempY == AlignType.Bottom ? AlignType.Left : tempY == AlignType.Top ? AlignType.Right : AlignType.Center;
                    yAlign = tempX == AlignType.Left ? AlignType.Top : tempX == AlignType.Right ? AlignType.Bottom : AlignType.Center;
                    break;
            }



            // Calculate initial x-coordinate.            
            double x =0;
            switch (xAlign)
            {
                case AlignType.Left:
                    x = xOffset;
                    break;
                case AlignType.Center:
                    x = (pageWidth - imageWidth) / 2 + xOffset;
                    break;
                case AlignType.Right:
                    x = pageWidth - imageWidth - xOffset;
                    break;
                default:
                    // A null or unrecognised alignment string ends here and fails the whole
                    // action.
                    throw new ArgumentException("Invalid horizontal alignment.");
            }

            // Calculate initial y-coordinate.
            double y =0;
            switch (yAlign)
            {
                case AlignType.Top:
                    y = yOffset;
                    break;
                case AlignType.Center:
                    y = (pageHeight - imageHeight) / 2 + yOffset;
                    break;
                case AlignType.Bottom:
                    y = pageHeight - imageHeight - yOffset;
                    break;
                default:
                    throw new ArgumentException("Invalid vertical alignment.");
            }

            return (x, y);

        }

        protected void SetActionOutput(int itemId, Microsoft.SharePoint.Client.File file)
        {
            var hostUrl = UrlUtility.GetHostUrl(ExecutionContext.WebUrl);

            var actionOutputs = new BaseInsertImageToPdfActionOutputs()
            {
                ItemID = itemId,
                FileName = file.Name,
                Url = UrlUtility.CombineUrl(hostUrl, file.ServerRelativeUrl),
                ServerRelativeUrl = file.ServerRelativeUrl
            };

            SetOutput(actionOutputs);

        }


    }

    public class BaseInsertImageToPdfExpressionsResult
    {
        public string TargetPage { get; set; }
        public int PageNumber { get; set; }
        public string HorizontalAlign { get; set; }
        public string VerticalAlign { get; set; }
        public int HorizontalOffset { get; set; }
        public int VerticalOffset { get; set; }

    }


    public class ImageData
    {
        /// <summary>
        /// With no image set, InsertImageToPdf leaves the PDF unchanged. Png is the default format.
        /// </summary>
        public ImageData()
        {
            Image = null;
            ImageFormat = ImageFormat.Png;
        }

        private System.Drawing.Bitmap _Image;
        public System.Drawing.Bitmap Image
        {
            get
            {
                return _Image;
            }
            set
            {
                _Image = value;
            }
        }

        //Default ImageFormat value is Png.
        private ImageFormat _ImageFormat;
        public ImageFormat ImageFormat
        {
            get
            {
                return _ImageFormat;
            }
            set
            {
                _ImageFormat = value;
            }
        }
    }
}
