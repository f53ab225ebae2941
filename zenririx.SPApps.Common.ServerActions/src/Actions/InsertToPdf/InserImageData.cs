/*
 * Mutable carrier for one image insertion: the PDF stream, the image, the alignment strings, the
 * offsets, the size, the target page choice and a page number. The image action fills it in
 * GetInsertDataAsync, where the base populates it first and Width and Height are then set from the
 * parsed expression results.
 */
using zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.Enums;
using System.IO;

namespace zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf
{
    public class InserImageData
    {
        private Stream _pDFFileStream;
        private ImageData _imageData;
        private string _xalign;
        private string _yalign;
        private int _xoffset;
        private int _yoffset;
        private int _width;
        private int _height;
        private TargetPage _targetPage;
        private int _pageNumber;

        public InserImageData()
        {
        }

        public Stream PDFFileStream { get => _pDFFileStream; set => _pDFFileStream = value; }
        public ImageData ImageData { get => _imageData; set => _imageData = value; }
        public string Xalign { get => _xalign; set => _xalign = value; }
        public string Yalign { get => _yalign; set => _yalign = value; }
        public int Xoffset { get => _xoffset; set => _xoffset = value; }
        public int Yoffset { get => _yoffset; set => _yoffset = value; }
        /// <summary>
        /// Width and Height arrive here as ints that are 0 whenever the configured text did not
        /// parse as an integer.
        /// </summary>
        public int Width { get => _width; set => _width = value; }
        public int Height { get => _height; set => _height = value; }
        public TargetPage TargetPage { get => _targetPage; set => _targetPage = value; }
        public int PageNumber { get => _pageNumber; set => _pageNumber = value; }
    }
}
