// Stands in for Microsoft.SharePoint.Client.FieldLookup.IsDependentLookup (SharePoint client
// library), read by 019's FieldsInfoProvider.
namespace Microsoft.SharePoint.Client
{
    public partial class FieldLookup
    {
        /// <summary>
        /// A dependent lookup is a secondary column of a lookup: it names its primary field.
        /// </summary>
        public bool IsDependentLookup => !string.IsNullOrEmpty(PrimaryFieldId);
    }
}
