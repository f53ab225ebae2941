namespace zenririx.SPApps.Common.ServerActions
{
    // Written from the callers in Actions/DocumentGenerator/DocXFileGenerator (the generate document action).
    // The keys below are the names under which GenerateDocumentAction records the evaluated settings of its
    // Template, Data and Target objects (their JSON names); the other values are what the callers and names imply.
    public static partial class Constants
    {
        /// <summary>Key of the evaluated data source type (Data.DataSourceType: SINGLE_ITEM or MULTIPLE_ITEMS).</summary>
        public const string DataSourceType = "DataSourceType";

        /// <summary>Key of the evaluated template path (Template.TemplateRelativePath).</summary>
        public const string DOCUMENT_LOCATION = "TemplateRelativePath";

        /// <summary>Key of the evaluated item id (Data.ItemID) of a single item document.</summary>
        public const string ITEM_ID = "ItemID";

        /// <summary>Key of the evaluated data list (Data.ListUrl).</summary>
        public const string LIST_LOCATION = "ListUrl";

        /// <summary>The author written into the generated document's package properties.</summary>
        public const string DOCUMENT_TEMPLATE_LOCATION = "zenririx";

        /// <summary>Put before the tag of a value that holds HTML markup, so that the HTML processor takes it
        /// (it starts with the HTML tag's name, and is SupportedTags.Additional, which that processor strips again).</summary>
        public const string HTML_MARKERS_PREFIX = "html_";

        /// <summary>Key of the text entry of a value given as key/value pairs (the HTML processor's content key).</summary>
        public const string PROPERTIES_TEXT = "content";

        /// <summary>The content type property and the field name the item's content type name is copied to
        /// (as LoopListItemsBatchValueLoader does).</summary>
        public const string CONTENT_TYPE_NAME_PROPERTY = "Name";
        public const string CONTENT_TYPE_FIELD = "ContentType";

        public static partial class FileExtensions
        {
            public const string DOCX = ".docx";
            public const string DOTX = ".dotx";
        }

        public static partial class Definitions
        {
            /// <summary>The URL type the data list is loaded with: a list of the current site.</summary>
            public const string LIST_NAME = "CURRENTSITE";
        }

        public static partial class Lists
        {
            public const string LIST_LOCATION = "ListUrl";
            public const string QUERY_EXPRESSION = "Query";
            public const string VIEW_LOCATION = "View";
        }

        public static partial class Errors
        {
            public const string SHOULD_BE_IN_SAME_WEB = "The template should be in the same web as the action.";
            public const string NOT_SUPPORTED_FILE_EXTENSION = "The template's file extension is not supported. Supported extensions: ";
            public const string PLEASE_PROVIDE_VALID_FILE = ". Please provide a valid file.";
            public const string TEMPLATE_TOBE_OPEN = "The document template could not be opened.";
        }
    }
}
