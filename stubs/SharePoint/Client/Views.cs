// Stand-in for Microsoft.SharePoint.Client View.ListViewXml: the view's schema as SharePoint gives it
// (its query, fields and row limit), built from the stand-in view's own properties.
using System.Linq;
using System.Security;

namespace Microsoft.SharePoint.Client
{
    public partial class View
    {
        public string ListViewXml =>
            "<View><Query>" + ViewQuery + "</Query><ViewFields>"
            + string.Concat(ViewFields.ToList().Select(f => "<FieldRef Name=\"" + SecurityElement.Escape(f.InternalName) + "\" />"))
            + "</ViewFields><RowLimit Paged=\"TRUE\">" + RowLimit + "</RowLimit></View>";
    }
}
