/*
 * Enums for Excel generation: the kind of a value, the data source type and the template url type.
 */
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{

    /// <summary>
    /// There are no StringValue attributes here, so only the member names and the default values 0
    /// to 3 identify each kind.
    /// </summary>
    public enum ExcelValueKind
    {
        Text,
        Number,
        DateTime,
        Boolean
    }

    /// <summary>
    /// Carries the same StringValue strings as DataSourceType in the document generation enums.
    /// </summary>
    public enum ExcelDataSourceType
    {
        [StringValue("NONE")]
        NONE,
        [StringValue("SINGLE_ITEM")]
        DATA_TYPE_SINGLE_ITEM,
        [StringValue("MULTIPLE_ITEMS")]
        DATA_TYPE_MULTIPLE_ITMES
    }

    public enum ExcelTemplateUrlType
    {
        [StringValue("NONE")]
        NONE,
        [StringValue("STATIC")]
        TEMPLATE_URL_TYPE_STATIC,
        [StringValue("DYNAMIC")]
        TEMPLATE_URL_TYPE_DYNAMIC,
    }
}
