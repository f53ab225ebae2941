// Stand-in for the server-side evaluation of CAML queries (SPQuery): Where (Eq, Neq, Lt, Leq, Gt, Geq,
// Contains, BeginsWith, IsNull, IsNotNull, In, Includes, NotIncludes, And, Or), OrderBy, RowLimit with
// ListItemCollectionPosition paging and the view Scope (default, FilesOnly, Recursive, RecursiveAll).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Client.StandIn;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Run filters the list's items by folder scope and then by the first element under Where. It
    /// sorts them by the OrderBy field refs, with the item id as the last key, skips past the id
    /// named in the paging info and cuts the result at RowLimit. Test recurses through And and Or,
    /// Actual turns an item's value into a list of comparable values, and Compare compares one of
    /// those with a Value element according to its runtime type.
    /// </summary>
    internal static class Caml
    {
        public static List<ItemData> Run(List list, CamlQuery query, out ListItemCollectionPosition next)
        {
            next = null;
            var data = list.Data;
            var xml = (query?.ViewXml ?? "").Trim();
            XElement view = string.IsNullOrEmpty(xml) ? new XElement("View") : XElement.Parse(xml.StartsWith("<View") ? xml : "<View>" + xml + "</View>");
            var scope = (string)view.Attribute("Scope") ?? "";
            var folder = (query?.FolderServerRelativeUrl ?? data.Url).TrimEnd('/');
            if (!folder.StartsWith("/")) folder = data.Url + "/" + folder;

            IEnumerable<ItemData> items = data.Items.Where(i => InScope(i, folder, scope));
            var where = view.Descendants("Where").FirstOrDefault();
            if (where != null && where.Elements().Any()) items = items.Where(i => Test(data, i, where.Elements().First()));

            var orders = view.Descendants("OrderBy").FirstOrDefault()?.Elements("FieldRef").ToList() ?? new List<XElement>();
            IOrderedEnumerable<ItemData> sorted = null;
            foreach (var o in orders)
            {
                var name = (string)o.Attribute("Name");
                bool desc = string.Equals((string)o.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase);
                Func<ItemData, object> key = i => SortKey(data, i, name);
                sorted = sorted == null ? (desc ? items.OrderByDescending(key, Comparer) : items.OrderBy(key, Comparer))
                    : (desc ? sorted.ThenByDescending(key, Comparer) : sorted.ThenBy(key, Comparer));
            }
            var result = (sorted == null ? items.OrderBy(i => i.Id) : sorted.ThenBy(i => i.Id)).ToList();

            var pos = query?.ListItemCollectionPosition?.PagingInfo;
            if (!string.IsNullOrEmpty(pos))
            {
                // Paging info carries only p_ID, and paging resumes after that id's place in the
                // newly sorted result, not by sort-field values as SharePoint's paging info does.
                // An id that is no longer in the result makes FindIndex give -1, so the page
                // starts again from the first item.
                var p = pos.Split('&').Select(s => s.Split('=')).FirstOrDefault(s => s[0] == "p_ID");
                if (p != null && int.TryParse(p[1], out var lastId))
                {
                    var at = result.FindIndex(i => i.Id == lastId);
                    result = result.Skip(at + 1).ToList();
                }
            }
            var limitText = view.Descendants("RowLimit").FirstOrDefault()?.Value;
            if (int.TryParse(limitText, out var limit) && limit > 0 && result.Count > limit)
            {
                result = result.Take(limit).ToList();
                next = new ListItemCollectionPosition { PagingInfo = "Paged=TRUE&p_ID=" + result.Last().Id };
            }
            return result;
        }

        static bool InScope(ItemData i, string folder, string scope)
        {
            var dir = (string)i.Values["FileDirRef"];
            bool isFolder = (int)i.Values["FSObjType"] == 1;
            bool direct = string.Equals(dir, folder, StringComparison.OrdinalIgnoreCase);
            bool under = direct || dir.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase);
            switch (scope.ToLowerInvariant())
            {
                case "recursive": return under && !isFolder;
                case "recursiveall": return under;
                case "filesonly": return direct && !isFolder;
                default: return direct;
            }
        }

        static bool Test(ListData list, ItemData item, XElement e)
        {
            var children = e.Elements().ToList();
            switch (e.Name.LocalName)
            {
                case "And": return children.All(c => Test(list, item, c));
                case "Or": return children.Any(c => Test(list, item, c));
            }
            var fieldRef = e.Element("FieldRef");
            var name = (string)fieldRef?.Attribute("Name");
            bool byId = string.Equals((string)fieldRef?.Attribute("LookupId"), "TRUE", StringComparison.OrdinalIgnoreCase);
            var actual = Actual(list, item, name, byId);
            switch (e.Name.LocalName)
            {
                case "IsNull": return actual.Count == 0;
                case "IsNotNull": return actual.Count > 0;
                case "In": return e.Descendants("Value").Any(v => actual.Any(a => Compare(a, v, item) == 0));
                // Membership ignores its Type and only matches a value equal to the number that a
                // UserID value compares against, whereas SharePoint checks the current user's
                // group membership.
                case "Membership": return actual.Any(a => a is double d && d == 1073741823);
            }
            var value = e.Element("Value");
            if (value == null) return false;
            switch (e.Name.LocalName)
            {
                case "Eq": return actual.Any(a => Compare(a, value, item) == 0);
                case "Neq": return !actual.Any(a => Compare(a, value, item) == 0);
                case "Lt": return actual.Any(a => Compare(a, value, item) < 0);
                case "Leq": return actual.Any(a => Compare(a, value, item) <= 0);
                case "Gt": return actual.Any(a => Compare(a, value, item) > 0);
                case "Geq": return actual.Any(a => Compare(a, value, item) >= 0);
                case "Contains": return actual.Any(a => Convert.ToString(a, CultureInfo.InvariantCulture).IndexOf(Text(value), StringComparison.OrdinalIgnoreCase) >= 0);
                case "BeginsWith": return actual.Any(a => Convert.ToString(a, CultureInfo.InvariantCulture).StartsWith(Text(value), StringComparison.OrdinalIgnoreCase));
                case "Includes": return actual.Any(a => Compare(a, value, item) == 0);
                case "NotIncludes": return !actual.Any(a => Compare(a, value, item) == 0);
            }
            throw new ServerException("Cannot complete this action. Unknown CAML element " + e.Name.LocalName);
        }

        /// <summary>The item's value(s) of a field, as strings, numbers, booleans or dates (empty when null).</summary>
        static List<object> Actual(ListData list, ItemData item, string name, bool byId)
        {
            var res = new List<object>();
            if (name == null || !item.Values.TryGetValue(name, out var t) || t.Type == JTokenType.Null) return res;
            var type = Values.Field(list, name)?.Type ?? "";
            foreach (var v in t is JArray a ? a.Children().ToArray() : new[] { t })
            {
                if (v is JObject o)
                {
                    if (o["LookupId"] != null) res.Add(byId ? (object)(double)(int)o["LookupId"] : (string)o["LookupValue"]);
                    else if (o["Url"] != null) res.Add((string)o["Url"]);
                    else if (o["Label"] != null) res.Add((string)o["Label"]);
                    continue;
                }
                var value = Values.Read(list, name, v);
                switch (value)
                {
                    case null: break;
                    case string s when s.Length == 0: break;
                    case DateTime d: res.Add(d); break;
                    case bool b: res.Add(b); break;
                    case string s: res.Add(s); break;
                    case Guid g: res.Add(g.ToString()); break;
                    default: res.Add(Convert.ToDouble(value, CultureInfo.InvariantCulture)); break;
                }
            }
            return res;
        }

        static string Text(XElement value) => value.Value;

        static int Compare(object actual, XElement value, ItemData item)
        {
            var type = (string)value.Attribute("Type") ?? "Text";
            var text = value.Value;
            switch (actual)
            {
                case double d:
                    if (value.Element("UserID") != null) return d.CompareTo(1073741823.0);
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? d.CompareTo(n) : string.Compare(d.ToString(CultureInfo.InvariantCulture), text, StringComparison.OrdinalIgnoreCase);
                case bool b:
                    return b.CompareTo(text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "yes", StringComparison.OrdinalIgnoreCase));
                case DateTime dt:
                    DateTime other;
                    var today = value.Element("Today");
                    if (today != null) other = DateTime.UtcNow.Date.AddDays((int?)today.Attribute("OffsetDays") ?? (int?)today.Attribute("Offset") ?? 0);
                    else if (value.Element("Now") != null) other = DateTime.UtcNow;
                    else other = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                    bool withTime = string.Equals((string)value.Attribute("IncludeTimeValue"), "TRUE", StringComparison.OrdinalIgnoreCase);
                    return withTime ? dt.CompareTo(other) : dt.Date.CompareTo(other.Date);
                default:
                    var s = (string)actual;
                    if ((type == "Number" || type == "Integer" || type == "Counter" || type == "Currency") && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var a) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var b2))
                        return a.CompareTo(b2);
                    return string.Compare(s, text, StringComparison.OrdinalIgnoreCase);
            }
        }

        static object SortKey(ListData list, ItemData item, string name) => Actual(list, item, name, false).FirstOrDefault();

        static readonly IComparer<object> Comparer = Comparer<object>.Create((x, y) =>
        {
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
            if (x is string xs && y is string ys) return string.Compare(xs, ys, StringComparison.OrdinalIgnoreCase);
            if (x.GetType() == y.GetType()) return ((IComparable)x).CompareTo(y);
            return string.Compare(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture), StringComparison.Ordinal);
        });
    }
}
