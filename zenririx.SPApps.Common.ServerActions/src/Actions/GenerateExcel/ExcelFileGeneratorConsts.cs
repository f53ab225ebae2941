namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    /// <summary>
    /// Keys under which ExcelFileGenerator reads the action's evaluated settings (written from its
    /// callers): the dotted names GenerateExcelAction records for the settings of Template, Data and
    /// Target ("Query", ...).
    /// </summary>
    internal static class Consts
    {
        public const string Template = "TemplateRelativePath";
        public const string DataSourceType = "DataSourceType";
        /// <summary>The data list, read through ListActionDataManager.LoadListAsync, which takes a list url.</summary>
        public const string DataSource = "ListUrl";
        public const string ItemID = "ItemID";
        public const string CamlQuery = "Query";
        public const string ViewIdentifier = "View";
        /// <summary>What the loop logger records as the list's identifier.</summary>
        public const string LoopIdentifyByValue = "ListUrl";
        /// <summary>Last character of a view identifier that ends with a view id ("...{guid}").</summary>
        public const string GUID_Bracket_END = "}";
    }

    /// <summary>
    /// The identifier type ExcelFileGenerator passes as the url type of the data list; it is not one
    /// of the cross-site types, so the list is loaded from the current site.
    /// </summary>
    internal static class ListIdentifierType
    {
        public const string ID = "ID";
    }

    /// <summary>
    /// What the loop logger records as the loop's expression when the data items are loaded in batches.
    /// </summary>
    internal static class LoopExpressionType
    {
        public const string BaseBatch = "BaseBatch";
    }
}
