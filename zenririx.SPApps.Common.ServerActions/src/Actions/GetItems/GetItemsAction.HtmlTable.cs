using Microsoft.SharePoint.Client;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetItems
{
    // The lost half of GetItemsAction, written from its caller (ExecuteSpecificListActionAsync): the items'
    // text values as an HTML table, one column per field. With view fields in the CAML query they are the
    // columns, in their order; without, the list's visible fields less the built-in columns (FilterSPFields).
    public partial class GetItemsAction
    {
        private string GetHtmlTable(List list, FieldStringValues[] values, List<string> viewFields)
        {
            var context = (ClientContext)list.Context;
            var listFields = list.Fields;
            context.Load(listFields);
            context.Load(list, l => l.BaseType);
            context.ExecuteQuery();
            var fields = FilterSPFields(list, listFields.Where(f => !f.Hidden).ToList(), viewFields);

            var html = new StringBuilder("<table><tr>");
            foreach (var field in fields)
            {
                html.Append("<th>").Append(WebUtility.HtmlEncode(field.Title)).Append("</th>");
            }
            html.Append("</tr>");
            foreach (var row in values ?? new FieldStringValues[0])
            {
                html.Append("<tr>");
                foreach (var field in fields)
                {
                    html.Append("<td>").Append(WebUtility.HtmlEncode(row[field.InternalName] ?? string.Empty)).Append("</td>");
                }
                html.Append("</tr>");
            }
            return html.Append("</table>").ToString();
        }
    }

    // Written from its caller (GetItemsAction.GetListItemsAsync): the list's items matching a CAML view,
    // loaded in one query.
    internal static class ClientContextListItemsExtensions
    {
        public static ListItemCollection GetListItems(this ClientContext context, List list, string viewXml)
        {
            var items = list.GetItems(new Microsoft.SharePoint.Client.CamlQuery { ViewXml = viewXml });
            context.Load(items);
            context.ExecuteQuery();
            return items;
        }
    }
}
