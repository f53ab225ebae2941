// Stands in for Microsoft.SharePoint.Client.ListItemFormUpdateValue's TypeId (the type of the field a form
// value was written to), which 004's FormUpdateErrorReporter reports with a broken value.
namespace Microsoft.SharePoint.Client
{
    public partial class ListItemFormUpdateValue
    {
        public string TypeId { get; set; }
    }
}
