namespace zenririx.SPApps.Common.ServerActions.Actions.ResizeImage
{
    /// <summary>Texts, field names and the image service's address parts the resize image action reads.</summary>
    internal static class _StringConstants
    {
        /// <summary>The extensions the action resizes (compared as they are, case-sensitive).</summary>
        public static readonly string[] TYPICAL_IMAGE_FILE_TYPES = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };

        public const string LIST_ITEM_URL_FIELD = "FileRef";
        public const string FILE_DIR_REF_FIELD = "FileDirRef";
        public const string FILE_NAME_FIELD = "FileLeafRef";

        /// <summary>The image service on the tenant's host: GET {tenant}/api/images/resize?itemUrl=&amp;width=&amp;height=.</summary>
        public const string WEBAPI_RELATIVE_PATH = "/api/";
        public const string RESIZE_IMAGE_ENDPOINT = "images/resize";
        /// <summary>Sent for a size that is not set: the service keeps the aspect ratio from the other one.</summary>
        public const string DEFAULT_VALUE_NONE = "none";
        public const string PERCENTAGE_CHAR = "%";
        public const string PNG_IMAGE_CONTENT_TYPE = "image/png";

        public const string LIST_URL_PLACEHOLDER = "{ListUrl}";
        public const string ACTION_TYPE_LIST_URL_PARAMETER_IS_MANDATORY = "The list URL is mandatory.";
        /// <summary>Passed as LoadListAsync's URL type: it names no URL type, so the list loads from its URL.</summary>
        public const string ACTION_TYPE_LIST_IS_NOT_FOUND = "The list was not found.";
        public const string ACTION_TYPE_LIST_IS_NOT_LIBRARY = "The list {ListUrl} is not a document library.";
        public const string ACTION_TYPE_LIST_URL_IS_NOT_FROM_CURRENT_SITE = "The list must be a list of the current site.";
        public const string ACTION_TYPE_FILE_NOT_IMAGE = "The file {ListUrl} is not an image.";
        public const string ACTION_TYPE_RESIZE_ERROR = "The image could not be resized: ";
        public const string ACTION_TYPE_COULD_NOT_UPDATE_SM_LIST_ITEM = "The resized image could not take the original file name.";
    }
}
