using zenririx.CSOM.Normalizers;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{
    // Written from its caller (LoopExpressionValuesManager).
    public static class ServerReference
    {
        public static class ListItemVersionFieldRetriever
        {
            /// <summary>SharePoint's version field ("Version"), which the loop leaves out of an item's values.</summary>
            public const string VERSION_FIELD_INTERNAL_NAME = "_UIVersionString";
        }
    }

    public static class FieldValueConverterExtensions
    {
        /// <summary>
        /// The converted value as the data source keeps it (text).
        /// </summary>
        public static string GetNormalizedValue(this ISPFieldValueConverter converter)
        {
            return converter?.Convert()?.ToString();
        }
    }
}
