namespace zenririx.SPApps.Common.ServerActions.Actions.MergePdfDocuments
{
    /// <summary>Texts and names the merge action reads.</summary>
    internal static class ActionConstants
    {
        public const string ACTION_LIST_FROM_CURRENT_SITE_ONLY = "The target library must be a library of the current site.";
        public const string ACTION_SOURCE_LIST_FROM_CURRENT_SITE_ONLY = "The source library must be a library of the current site.";
        /// <summary>
        /// Passed as LoadListAsync's URL type: it names no URL type (parses as NONE), so the list loads
        /// from its URL; the action checks DYNAMIC URLs itself before.
        /// </summary>
        public const string ACTION_LIST_PARAM_NAME = "ListUrl";
        public const string ACTION_ERROR_OPERATION_COULD_NOT_BE_EXECUTED = "The operation could not be executed: the sources hold no PDF file to merge.";
    }

    /// <summary>Internal names of a library's file fields.</summary>
    internal static class LibraryCommonFieldNames
    {
        public const string FileLeafRefName = "FileLeafRef";
        public const string FileRefName = "FileRef";
    }
}
