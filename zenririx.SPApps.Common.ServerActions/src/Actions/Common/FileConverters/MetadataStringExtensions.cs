namespace zenririx.SPApps.Common.ServerActions.Actions.Common.FileConverters
{
    public static class MetadataStringExtensions
    {
        /// <summary>
        /// A metadata value as SharePoint's rendered data compares it: without surrounding white
        /// space and without a leading dot (" .docx " gives "docx").
        /// </summary>
        public static string SPMetadataTrim(this string value)
        {
            return value?.Trim().TrimStart('.');
        }
    }
}
