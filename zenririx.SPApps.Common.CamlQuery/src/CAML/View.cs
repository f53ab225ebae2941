using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.CamlQuery.CAML
{
    public partial class View
    {
        /// <summary>
        /// Parses a CAML View element (as GetCAML writes it) into a View.
        /// </summary>
        public static View GetFromCaml(string caml)
        {
            return CamlSerializer.Deserialize2<View>(caml);
        }

        /// <summary>
        /// Maps term GUIDs to their lookup ids in the site's hidden taxonomy list (IdForTerm -> item ID).
        /// Terms the list does not hold are left out; a site without the list gives an empty map.
        /// </summary>
        private static Dictionary<string, int> GetTermIds(ClientContext context, List<string> termIds)
        {
            var result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            if (termIds == null || termIds.Count == 0)
            {
                return result;
            }

            var web = context.Site.RootWeb;
            var hiddenList = web.GetList(web.ServerRelativeUrl.TrimEnd('/') + "/Lists/TaxonomyHiddenList");
            var values = string.Concat(termIds.Select(t => "<Value Type='Text'>" + t + "</Value>"));
            var items = hiddenList.GetItems(new Microsoft.SharePoint.Client.CamlQuery
            {
                ViewXml = "<View><Query><Where><In><FieldRef Name='IdForTerm' /><Values>" + values + "</Values></In></Where></Query></View>"
            });
            context.Load(items);
            try
            {
                context.ExecuteQuery();
            }
            catch (ServerException)
            {
                return result;
            }

            foreach (var item in items)
            {
                var termId = Convert.ToString(item["IdForTerm"]);
                var key = termIds.FirstOrDefault(t => string.Equals(t, termId, StringComparison.OrdinalIgnoreCase));
                if (key != null)
                {
                    result[key] = item.Id;
                }
            }
            return result;
        }
    }
}
