namespace zenririx.SPApps.Common.ServerActions.Actions.StoreFile
{
    /// <summary>
    /// Written from its caller (StoreFileAction.cs): the data-URL pattern, the Base64 check and the MIME
    /// types a Base64 source may declare, with the extension each gives a file name that has none.
    /// Values not shown by the first commit: the MIME types are the registered ones their names say;
    /// defaultExtension (used for JPEG) is ".txt"; text content takes defaultTxtExtension, the extension the other
    /// design of the action (StoreFileAction.2.cs) gives it.
    /// </summary>
    internal static class StoreFileActionConstant
    {
        // data:[<mime type>[;charset=...]];base64,<data>
        public const string DataUrlSchemeRegex = @"^\s*data:([^;,]*(?:;\s*charset=[^;,]+)?);base64,(.*)$";
        public const int ParameterGroupIndex = 1;
        public const int DataGroupIndex = 2;
        public const string Base64StringRegex = @"^[a-zA-Z0-9\+/]*={0,3}$";

        public const string ImgPNGMIME = "image/png";
        public const string JpegMime = "image/jpg";
        public const string ImgJpegMIME = "image/jpeg";
        public const string WebpMIME = "image/webp";
        public const string ImgGifMIME = "image/gif";
        public const string ImgTiffMIME = "image/tiff";
        public const string ApplicationJsonMime = "application/json";
        public const string JsonMime = "application/x-json";
        public const string TextJson = "text/json";
        public const string JsonUTF8Mime = "application/json;charset=utf-8";
        public const string SheetMime = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        public const string DocMime = "application/msword";
        public const string DocXMime = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
        public const string PdfMime = "application/pdf";
        public const string TXTMIME = "text/plain";
        public const string TextMime = "text/txt";
        public const string HTMLMIME = "application/xhtml+xml";
        public const string TextHtmlMIME = "text/html";

        public const string defaultExtension = ".txt";
        public const string defaultPNGExtension = ".png";
        public const string defaultWebEXTension = ".webp";
        public const string defaultGIFExtension = ".gif";
        public const string defaultTIFFExtension = ".tiff";
        public const string defaultJsonExtension = ".json";
        public const string defaultTextJsonExtension = ".json";
        public const string defaultXlsxExtension = ".xlsx";
        public const string defaultDocExtension = ".doc";
        public const string defaultDocXExtension = ".docx";
        public const string defaultPdfExtension = ".pdf";
        public const string defaultTxtExtension = ".txt";
        public const string defaultTextExtension = ".txt";
        public const string defaultHtmlExtension = ".html";
        public const string defaultTextHtmlExtension = ".html";
    }

    /// <summary>
    /// Written from its caller (StoreFileAction.cs): the names under which the action reads its evaluated
    /// settings, i.e. the JSON names of StoreFileActionData's properties.
    /// </summary>
    internal static class StoreFileInputParameters
    {
        public const string folderpath = "TargetFolder";
        public const string conflictbehavior = "NameConflictBehavior";
    }
}
