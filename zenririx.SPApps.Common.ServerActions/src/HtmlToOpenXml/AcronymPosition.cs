namespace HtmlToOpenXml
{
    /// <summary>
    /// Specifies the possible location of acronyms in the document.
    /// </summary>
    public enum AcronymPosition
    {
        /// <summary>
        /// The acronyms are displayed at end of the section.
        /// </summary>
        PageEnd,

        /// <summary>
        /// The acronyms are displayed at end of the document.
        /// </summary>
        DocumentEnd,
    }
}
