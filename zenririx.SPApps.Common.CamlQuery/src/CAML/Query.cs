/*
 * Provides an in-memory model of a CAML view and its query: the query's Where filter, OrderBy and
 * GroupBy parts, plus the view's row limit, scope, query options and view fields. Apply runs the
 * filter and then the ordering over an IQueryable of list items. Merge folds a second view or
 * query into this one. NormalizeEx first normalizes the view, then collects the text values given
 * for TermIdSingle and TermIdMulti comparisons that parse as GUIDs. It resolves them through the
 * client context to integer ids and rewrites those values in place as Integer values.
 */
using System;
using System.Collections.Generic;
using zenririx.SPApps.Common.CamlQuery.Common;
using zenririx.SPApps.Common.CamlQuery.Filters;
using System.Xml.Serialization;
using System.Xml;
using System.Linq;
namespace zenririx.SPApps.Common.CamlQuery.CAML
{
    /// <summary>
    /// Holds the three optional parts of a CAML query; each may be null, and every member below
    /// checks for null before using a part.
    /// </summary>
    public class Query
    {
        private OrderBy _orderBy;
        private WhereFilter _where;
        private GroupByDefinition _groupBy;

        public OrderBy OrderBy
        {
            get
            {
                return _orderBy;
            }
            set
            {
                _orderBy = value;
            }
        }
        /// <summary>
        /// Элемент GroupBy запроса.
        /// </summary>
        public GroupByDefinition GroupBy
        {
            get
            {
                return _groupBy;
            }
            set
            {
                _groupBy = value;
            }
        }

        public WhereFilter Where
        {
            get
            {
                return _where;
            }
            set
            {
                _where = value;
            }
        }
        /// <summary>
        /// Применяет запрос к набору элементов.
        /// </summary>
        /// <param name="listItems">Набор элементов.</param>
        /// <param name="localListItemValues">Набор значений (для полей сложных типов).</param>
        /// <returns>Набор элементов.</returns>
        public IQueryable<LocalListItem> Apply(IQueryable<LocalListItem> listItems, IQueryable<LocalListItemValue> localListItemValues)
        {
            // Где
            if (Where != null)
            {
                // Filtering happens first, so the ordering step only sees items that passed the
                // Where filter; GroupBy is never applied here and is only reported through
                // GetGroupByConditions.
                listItems = Where.Filter(listItems);
            }
            // Упорядочить
            if (OrderBy != null)
            {
                // Ordering also gets the separate value set because ordering by fields of complex
                // types needs values that are not on the item itself.
                listItems = OrderBy.Order(listItems, localListItemValues);
            }
            return listItems;
        }
        /// <summary>
        /// Возвращает всю информацию об группировке элементов, заданную запросом.
        /// </summary>
        /// <returns>Информация об группировке.</returns>
        public IEnumerable<GroupInfo> GetGroupByConditions()
        {
            if (GroupBy != null)
            {
                return GroupBy.GetGroupByConditions();
            }
            // Returns an empty list rather than null, so callers can always enumerate the result.
            return new List<GroupInfo>();
        }
        public List<string> GetFieldNames()
        {
            // Names are appended in Where, OrderBy, GroupBy order with no de-duplication, so a
            // field used in both Where and OrderBy appears twice.
            List<string> fieldNames = new List<string>();
            // Где
            if (Where != null)
            {
                fieldNames.AddRange(Where.GetFieldNames());
            }
            // Упорядочить
            if (OrderBy != null)
            {
                fieldNames.AddRange(OrderBy.GetFieldNames());
            }
            if (this.GroupBy != null)
            {
                fieldNames.AddRange(this.GroupBy.GetFieldNames());
            }
            return fieldNames;
        }
        public void Normalize()
        {
            // Only the Where part is normalized; OrderBy and GroupBy are left unchanged.
            if (Where != null)
            {
                Where.Normalize();
            }
        }
        /// <summary>
        /// Объединяет два запроса.
        /// </summary>
        /// <param name="anotherQuery">Добавляемый запрос.</param>
        public void Merge(Query anotherQuery)
        {
            // anotherQuery must not be null. Where both queries have a part it is merged into this
            // one; where only the other has it, that part is taken over; GroupBy is not merged at
            // all.
            if (Where != null && anotherQuery.Where != null)
            {
                Where.Merge(anotherQuery.Where);
            }
            else if (anotherQuery.Where != null)
            {
                this.Where = anotherQuery.Where;
            }

            if (this.OrderBy != null && anotherQuery.OrderBy != null)
            {
                this.OrderBy.Merge(anotherQuery.OrderBy);
            }
            else if (anotherQuery.OrderBy != null)
            {
                this.OrderBy = anotherQuery.OrderBy;
            }
        }
    }

    public partial class View : ICloneable
    {
        private Query query = null;
        String _Scope = null;
        private List<ViewAttributes> queryOptions =  null;
        String _RowLimit = null;
        private List<Common.FieldRef> _ViewFields = null;

        public List<Common.FieldRef> ViewFields
        {
            get
            {
                return _ViewFields;
            }
            set
            {
                _ViewFields = value;
            }
        }

        public String RowLimit
        {
            get
            {
                return _RowLimit;
            }
            set
            {
                _RowLimit = value;
            }
        }
        public List<ViewAttributes> QueryOptions
        {
            get
            {
                return queryOptions;
            }
            set
            {
                queryOptions = value;
            }
        }
        [XmlAttribute]
        public String Scope
        {
            get
            {
                return _Scope;
            }
            set
            {
                _Scope = value;
            }
        }
        public Query Query
        {
            get
            {
                return this.query;
            }
            set
            {
                this.query = value;
            }
        }

        /// <summary>
        /// Clones by serializing this view to CAML and parsing it back, so the clone holds only
        /// what survives the XML round trip.
        /// </summary>
        public object Clone()
        {
            View viewClone = View.GetFromCaml(this.GetCAML());
            if (this.ViewFields == null)
            {
                // Keeps the clone's ViewFields null when the source's is null, whatever the round
                // trip produced.
                viewClone.ViewFields = null;
            }
            return viewClone;
        }

        public string GetCAML()
        {
            // Serializes with the View type's cached serializer, indented and without an XML
            // declaration or namespace attributes.
            return CamlSerializer.Serialize(this);
        }

        /// <summary>
        /// Нормализация элемента.
        /// </summary>
        public void Normalize()
        {
            // Empty QueryOptions and ViewFields lists are turned into null, so an empty list and
            // an absent one end up in the same state.
            if (QueryOptions != null && QueryOptions.Count == 0)
            {
                QueryOptions = null;
            }

            if (ViewFields != null && ViewFields.Count == 0)
            {
                ViewFields = null;
            }

            if (Query != null)
            {
                Query.Normalize();
            }
        }
        /// <summary>
        /// Расширенная нормализация CAML-запроса. После работы метода все 
        /// CAML-запросы содержат в себе пары поле. значение. Даже если 
        /// они в виде ключей.
        /// </summary>
        /// <param name="context">Контекст.</param>
        public void NormalizeEx(Microsoft.SharePoint.Client.ClientContext context)
        {
            // The order matters: normalizing comes first, then the GUID values are gathered,
            // resolved through the context in one call, and finally substituted.
            Normalize();
            List<string> termIds = GetTermIdGuids();
            Dictionary<string, int> termIdsLookup = GetTermIds(context, termIds);
            SubstituteTermIds(termIdsLookup);
        }

        public void Merge(View viewClone)
        {
            // viewClone must not be null. The Query is merged with the same rules as Query.Merge.
            if (this.Query != null && viewClone.Query != null)
            {
                this.Query.Merge(viewClone.Query);
            }
            else if (viewClone.Query != null)
            {
                this.Query = viewClone.Query;
            }

            // Scope and RowLimit are taken from the other view only when it sets them to a
            // non-empty string; ViewFields and QueryOptions are not merged.
            string scope = viewClone.Scope;
            if (!String.IsNullOrEmpty(scope))
            {
                Scope = scope;
            }

            string rowLimit = viewClone.RowLimit;
            if (!String.IsNullOrEmpty(rowLimit))
            {
                RowLimit = rowLimit;
            }
        }

        private void SubstituteTermIds(Dictionary<string, int> termIdsLookup)
        {
            // With no resolved ids there is nothing to substitute, so the expected values are not
            // collected at all.
            if (termIdsLookup.Count == 0)
            {
                return;
            }
            // The expected values are the objects inside the filter tree, so changing them edits
            // this view's query directly.
            foreach (var expectedValue in GetTermIdExpectedValues())
            {
                string termIdCandidate = expectedValue.Value;
                if (!String.IsNullOrEmpty(termIdCandidate) && termIdsLookup.ContainsKey(termIdCandidate))
                {
                    expectedValue.Type = "Integer";
                    // For example, a text value found in the lookup with id 12 becomes Type
                    // "Integer" and Value "12". Because only Text values are collected, a later
                    // NormalizeEx call skips values that were already substituted.
                    expectedValue.Value = termIdsLookup[termIdCandidate].ToString();
                }
            }
        }
        public List<string> GetTermIdGuids()
        {
            // Only values that Guid.TryParse accepts are kept. Distinct compares the raw strings,
            // so the same GUID written in two formats is listed twice.
            return this.GetTermIdExpectedValues().Where(ev => Guid.TryParse(ev.Value, out _)).Select(ev => ev.Value).Distinct().ToList(); 
        }
        public List<ExpectedValue> GetTermIdExpectedValues()
        {
            List<ExpectedValue> result = new List<ExpectedValue>();

            // The null-conditional chain yields null when there is no Query or no Where, and both
            // collection steps are then skipped.
            List<ComparisonFilter> comparisons = Query?.Where?.FindFilterElements<ComparisonFilter>();
            if (comparisons != null)
            {
                // Keeps TermIdMulti and TermIdSingle comparisons whose expected value is non-null
                // and has Type "Text".
                var values = comparisons
                    .Where(f => f.ExpectedValue?.Value != null && (f.Type.Equals("TermIdMulti") || f.Type.Equals("TermIdSingle")))
                    .Select(f => f.ExpectedValue)
                    .Where(ev => ev != null && ev.Type.Equals("Text"))
                    .ToList();

                result.AddRange(values);
            }


            // In filters contribute each non-null Text value from their ExpectedValues list, using
            // the same term-type test as the comparisons.
            var prepareInFilter = Query?.Where?.FindFilterElements<InFilter>();

            if (prepareInFilter != null)
            {
                var values2 = prepareInFilter
                    .Where(f => f.ExpectedValues != null && (f.Type.Equals("TermIdMulti") || f.Type.Equals("TermIdSingle")))
                    .SelectMany(f => f.ExpectedValues)
                    .Where(ev => ev != null && ev.Type.Equals("Text"))
                    .ToList();

                result.AddRange(values2);
            }

            return result;
        }
        
        private static string _NormalizeGuid(string guidCandidate)
        {
            if (String.IsNullOrEmpty(guidCandidate))
            {
                return guidCandidate;
            }

            // Inside the character class, "{-}" is a range from '{' to '}', so the pattern removes
            // '{', '|' and '}' characters. Null or empty input is returned as it is.
            return System.Text.RegularExpressions.Regex.Replace(guidCandidate, "[{-}]", "");
        }
    }

    /// <summary>
    /// Used for the view's QueryOptions entries; Scope is written as an XML attribute, not as an
    /// element.
    /// </summary>
    public class ViewAttributes
    {
        private String scope = null;

        [XmlAttribute()]
        public String Scope
        {
            get
            {
                return this.scope;
            }
            set
            {
                this.scope = value;
            }
        }
    }
}
