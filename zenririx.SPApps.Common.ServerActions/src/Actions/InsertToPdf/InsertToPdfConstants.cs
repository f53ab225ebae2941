namespace zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf
{
    /// <summary>
    /// Names under which the insert-into-PDF actions read their evaluated placement settings: the
    /// JSON names of BaseInsertImageToPdfActionData's settings.
    /// </summary>
    internal static class ActionOutputFields
    {
        public const string TARGET_PAGE = "TargetPage";
        public const string TARGET_PAGER_NUMBER = "PageNumber";
        public const string HORIZONTAL_ALIGN = "HorizontalAlign";
        public const string VERTICAL_ALIGN = "VerticalAlign";
        public const string HOFFSETT = "HorizontalOffset";
        public const string VOFFSET = "VerticalOffset";
    }

    /// <summary>
    /// The alignment values as the settings hold them: the string values of Enums.HorizontalAlignment
    /// and Enums.VerticalAlignment (MIDDLE centres either way).
    /// </summary>
    internal static class AlignType
    {
        public const string Left = "LEFT";
        public const string Center = "MIDDLE";
        public const string Right = "RIGHT";
        public const string Top = "TOP";
        public const string Bottom = "BOTTOM";
    }
}

namespace zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.InsertImageToPdf
{
    /// <summary>Names under which the insert image action reads its own evaluated settings (their JSON names).</summary>
    internal static class Keys
    {
        public const string EF_LIST_ITEM_ID_KEY = "ListItemId";
        public const string EF_IMAGE_SOURCE_KEY = "ImageSource";
        public const string EF_BASE_64_KEY = "Base64";
        public const string EF_WIDTH_KEY = "Width";
        public const string EF_HEIGHT_KEY = "Height";
        public const string EF_TARGET_LIST_ITEM_ID_KEY = "TargetListItemId";
    }
}
