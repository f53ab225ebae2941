/*
 * Message texts of the PDF merge action, all plain constants. Pieces that end in _End, or that
 * have a matching follow-up, are joined around a value; the ones with {n} placeholders go through
 * string.Format.
 */
namespace zenririx.SPApps.Common.ServerActions
{
    /// <summary>Texts of the merge PDF documents action's messages (a text and its _End are put around a value).</summary>
    public static partial class Resources
    {
        /// <summary>
        /// Read together with its _End: The target file 'report.pdf' already exists.
        /// </summary>
        public const string TargetFileAlreadyExistException = "The target file '";
        public const string TargetFileAlreadyExistException_End = "' already exists.";
        public const string SourceSkippedNoItemIds = "The source was skipped because it names no item ids: ";
        public const string SourceSkippedNotDocumentLibrary = "The source '";
        public const string SourceSkippedNotDocumentLibrary_End = "' was skipped because it is not a document library.";
        /// <summary>{0}: item id, {1}: file name, {2}: the source's list URL.</summary>
        public const string SourceSkippedItemIsNotFile = "Item {0} ({1}) of '{2}' was skipped because it is not a file.";
        /// <summary>
        /// Takes the same arguments as SourceSkippedItemIsNotFile: item id, file name and list URL.
        /// </summary>
        public const string SourceSkippedFileIsNotPdf = "Item {0} ({1}) of '{2}' was skipped because it is not a PDF file.";
        /// <summary>
        /// FileNotFoundInSite, the item ids, FileIsInLibrary and the library read as one sentence
        /// when joined in that order.
        /// </summary>
        public const string FileNotFoundInSite = "The files of the items ";
        public const string FileIsInLibrary = " could not be loaded from the library ";
        public const string ColonDelimiter = ": ";
        /// <summary>
        /// Joined around the limit with TotalSelectedFilesSizeIs: The selected files exceed the
        /// maximum allowed size of 50 MB.
        /// </summary>
        public const string AmountOfSelectedFilesExceedingMaxAllowedMb = "The selected files exceed the maximum allowed size of ";
        public const string TotalSelectedFilesSizeIs = " MB. ";
        /// <summary>{0}: the total in MB, {1}: the file that crossed the limit.</summary>
        public const string TotalSelectedFilesSizeIs_Location = "The total size reached {0} MB at '{1}'.";
        /// <summary>
        /// Read with its _End around the raw text: The item id 'abc' is not a number.
        /// </summary>
        public const string InvalidListItemId = "The item id '";
        public const string InvalidListItemId_End = "' is not a number.";
        public const string NoValidPdfFilesAvailableToBeMergedIntoASingleFile = "No valid PDF files are available to be merged into a single file.";
        public const string FileCouldNotBeRead = "The file could not be read: ";
        public const string PdfFileCouldNotBeOpened = "The PDF file could not be opened: ";
        public const string TargetFileNameMissing = "The target file name is missing.";
    }
}
