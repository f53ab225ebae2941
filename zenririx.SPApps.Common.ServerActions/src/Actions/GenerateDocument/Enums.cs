/*
 * Enums that say how a document template's url is given and whether the data comes from one item
 * or several, each tied to a string by StringValue.
 */
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument
{
    public enum TemplateUrlType
    {
        [StringValue("NONE")]
        NONE,
        [StringValue("STATIC")]
        TEMPLATE_URL_TYPE_STATIC,
        [StringValue("DYNAMIC")]
        TEMPLATE_URL_TYPE_DYNAMIC,
    }

    public enum DataSourceType
    {
        [StringValue("NONE")]
        NONE,
        [StringValue("SINGLE_ITEM")]
        DATA_TYPE_SINGLE_ITEM,
        [StringValue("MULTIPLE_ITEMS")]
        DATA_TYPE_MULTIPLE_ITMES
    }
}
