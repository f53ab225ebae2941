/*
 * Builds CAML view XML from fragments and loads list items with it. The main GetListItems rewrites
 * the text in a fixed order: decode, wrap in Query, row limit, view fields, view attributes, then
 * optional normalization. It only queues the load and leaves execution to the caller. The list-id
 * overload runs its query at once and supports paging. Both load only the field names given to the
 * constructor when any are given.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace zenririx.CSOM.DataProviders
{
    using zenririx.PartnerPortal.Shared.ServerUtilities;
    using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
    using Microsoft.SharePoint.Client;
    using zenririx.SPApps.Common.CamlQuery.CAML;

    public partial class ListItemsDataProvider : BaseDataProvider
    {
        /// <summary>
        /// When this is null, items are loaded with their default properties; otherwise only these
        /// fields are included.
        /// </summary>
        private List<string> m_fieldNames;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="context"></param>
        /// <param name="fieldNames"></param>
        public ListItemsDataProvider(ClientContext context, List<string> fieldNames = null)
            : base(context)
        {
            m_fieldNames = fieldNames;
        }

        public ListItemCollection GetListItems(
            List list,
            string viewXml,
            int? maxRowNumber,
            string viewAttributes,
            string[] viewFields = null,
            bool normalizeCaml = false)
        {
            // Text that starts with the CAMLFilterMod: prefix goes through
            // XmlUtility.CAMLFilterDecode before any other step.
            if (!string.IsNullOrEmpty(viewXml) && viewXml.StartsWith("CAMLFilterMod:"))
            {
                viewXml = XmlUtility.CAMLFilterDecode(viewXml);
            }
            // Text without <Query> is taken as a bare condition. For example, a FieldRef plus a
            // Value becomes <Query><Where><Eq>…</Eq></Where></Query>, while a condition that
            // already holds <In> goes inside Where unwrapped. The result has no <View> tag.
            viewXml = viewXml.IndexOf("<Query>") != -1 ? viewXml
                : "<Query><Where>" + NormalizeWhereClause(viewXml) + "</Where></Query>";

            // RowLimit is placed just after </Query>, so it is added only when the text already
            // contains that closing tag.
            if (maxRowNumber != null)
            {
                viewXml = viewXml.Replace("</Query>", "</Query><RowLimit>" + maxRowNumber.Value.ToString() + "</RowLimit>");
            }

            if ((viewFields != null) && (viewFields.Length > 0))
            {
                string viewFieldsPart = "<ViewFields>" + string.Join(String.Empty, viewFields.Select(f => $"<FieldRef Name='{f}' />").ToArray()) + "</ViewFields>";
                int viewFieldsStart = viewXml.IndexOf("<ViewFields />");
                int viewFieldsEnd = (viewFieldsStart != -1) ? viewXml.IndexOf("</ViewFields>") : -1;
                if (viewFieldsEnd != -1)
                {
                    // 13 is the length of "</ViewFields>", which moves the end index just past the
                    // closing tag.
                    viewFieldsEnd += 13;
                }

                // replace previous ViewFields definition (if any), or add as last element before closing Query tag
                if ((viewFieldsStart != -1) && (viewFieldsEnd != -1))
                {
                    viewXml = viewXml.Substring(0, viewFieldsStart) + viewFieldsPart + viewXml.Substring(viewFieldsEnd);
                }
                else
                {
                    viewXml = viewXml.Replace("</Query>", viewFieldsPart + "</Query>");
                }
            }

            if (string.IsNullOrEmpty(viewAttributes) == false)
            {
                // Attributes are added only where the text has a bare <View> tag. Conditions
                // wrapped above have none, so this step does nothing for them.
                viewXml = viewXml.Replace("<View>", "<View " + viewAttributes + ">");
            }

            if (normalizeCaml)
            {
                // If normalization fails, the error is logged with the current CAML and the text
                // is used without normalization.
                try
                {
                    var normalizedView = zenririx.SPApps.Common.CamlQuery.CAML.View.GetFromCaml(viewXml);
                    if (normalizedView != null)
                    {
                        normalizedView.NormalizeEx(Context);
                        viewXml = normalizedView.GetCAML();
                    }
                }
                catch (Exception ex)
                {
                    TelemetryLogger.TrackException(ex, new Dictionary<string, string>
                    {
                        { "SiteCollectionUrl", "unknown" },
                        { "CAML", viewXml},
                    });
                }
            }

            var camlQuery = new CamlQuery
            {
                ViewXml = viewXml
            };

            // With DatesInUtc set to false, returned dates are not in UTC.
            camlQuery.DatesInUtc = false;

            var listItems = list.GetItems(camlQuery);
            if (m_fieldNames != null)
            {
                // Each name adds its own Load with an Include of that field, so the loaded items
                // carry only the listed fields.
                m_fieldNames.ForEach(f => Context.Load(listItems, items => items.Include(i => i[f])));
            }
            else
            {
                Context.Load(listItems);
            }

            // The items are queued but not fetched, and stay empty until the caller executes the
            // context.
            return listItems;
        }

        public ListItemCollection GetListItems(List list, string viewXml, int? maxRowNumber)
        {
            // Passes null attributes, no view fields and no normalization.
            return GetListItems(list, viewXml, maxRowNumber, null);
        }

        /// <summary>
        /// Runs the view query on the list with that id, from the given page position, and returns the
        /// loaded page (its ListItemCollectionPosition leads to the next one).
        /// </summary>
        public ListItemCollection GetListItems(Guid listId, string viewXml, ListItemCollectionPosition position = null)
        {
            var camlQuery = new CamlQuery
            {
                ViewXml = viewXml,
                ListItemCollectionPosition = position
            };

            var listItems = Web.Lists.GetById(listId).GetItems(camlQuery);
            if (m_fieldNames != null)
            {
                m_fieldNames.ForEach(f => Context.Load(listItems, items => items.Include(i => i[f])));
            }
            else
            {
                Context.Load(listItems);
            }
            // Unlike the overload above, this one executes at once, so the returned page is ready
            // to read.
            Context.ExecuteQuery();

            return listItems;
        }

        private static string NormalizeWhereClause(string s)
        {
            // A condition without <In> is wrapped in <Eq>; one with <In> is returned as it is.
            if (s.IndexOf("<In>") == -1)
            {
                return "<Eq>" + s + "</Eq>";
            }
            else
            {
                return s;
            }
        }
    }
}
