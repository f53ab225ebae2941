namespace HtmlToOpenXml
{
    /// <summary>
    /// Stylistic duplicates
    /// </summary>
    internal enum FontWeight
    {
        Normal = 0,

        Bold = 1,

        /// <summary>
        /// Bold and Bolder share the value 1, so they are equal and cannot be told apart.
        /// </summary>
        Bolder = 1,
    }
}
