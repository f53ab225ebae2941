namespace zenririx.SPApps.Common.ServerActions.Common
{
    /// <summary>
    /// Names under which the actions read reserved inputs from their evaluated settings
    /// (model[EReservedExpressionInput.X.ToString()]): the JSON names of the settings of the action
    /// data classes (ListItemId, TransferActionData's target settings, TargetFileName).
    /// </summary>
    public static partial class EReservedExpressionInput
    {
        public const string CURRENT_SOURCE_ITEM_ID = "ListItemId";
        /// <summary>The target list's URL (LoadListAsync's first argument).</summary>
        public const string TARGET_WEB = "TargetListUrl";
        /// <summary>The target list URL's type (LoadListAsync's second argument).</summary>
        public const string TARGET_LIST = "TargetListUrlType";
        public const string CONFLICT_RESOLVE_TYPE = "NameConflictBehavior";
        public const string TARGET_FILE_NAME = "TargetFileName";
        public const string TARGET_SUB_FOLDER = "TargetFolder";
    }
}
