// Stand-in for Microsoft.SharePoint.Client ListItem and the field value types (FieldLookupValue, FieldUserValue,
// FieldUrlValue, ListItemFormUpdateValue), with the conversion between the store's JSON
// and the client types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Client.StandIn;
using Microsoft.SharePoint.Client.Taxonomy;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public partial class ListItem : SecurableObject
    {
        /// <summary>
        /// ListItem locates its data through a function each time it is read, collects values set
        /// through the indexer in a pending map, and writes them only when Update, SystemUpdate or
        /// UpdateOverwriteVersion queues a save on the context. Values converts between the stored
        /// JSON and the client value types on read and write.
        /// </summary>
        readonly Func<ItemData> find;
        ItemData created;
        readonly string folderUrl;
        readonly Dictionary<string, object> pending = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ListItem(ClientContext ctx, List list, Func<ItemData> find) : base(ctx) { ParentList = list; this.find = find; }
        internal ListItem(ClientContext ctx, List list, ItemData data) : this(ctx, list, () => data) { }
        internal ListItem(ClientContext ctx, List list, ItemData newData, string folderUrl) : base(ctx) { ParentList = list; created = newData; find = () => created; this.folderUrl = folderUrl; }

        internal ItemData Data => find() ?? throw new ServerException("Item does not exist. It may have been deleted by another user.", "System.ArgumentException", -2147024809);
        internal override bool IsNull => find() == null;
        internal override void Validate() { if (Loaded) { var d = Data; } }
        internal override List<RoleAssignmentData> Assignments => Data.RoleAssignments;
        internal override bool Unique { get => Data.HasUniqueRoleAssignments; set => Data.HasUniqueRoleAssignments = value; }
        bool IsNew => created != null && !ParentList.Data.Items.Contains(created);

        public List ParentList { get; }
        public int Id => Data.Id;
        public FileSystemObjectType FileSystemObjectType => (int)Data.Values["FSObjType"] == 1 ? FileSystemObjectType.Folder : FileSystemObjectType.File;
        public Dictionary<string, object> FieldValues
        {
            get
            {
                var d = Data.Values.ToDictionary(kv => kv.Key, kv => Values.Read(ParentList.Data, kv.Key, kv.Value), StringComparer.OrdinalIgnoreCase);
                foreach (var f in ParentList.Data.Fields) if (!d.ContainsKey(f.InternalName)) d[f.InternalName] = null;
                foreach (var kv in pending) d[kv.Key] = kv.Value;
                VersionFields.Add(d);
                return d;
            }
        }
        public FieldStringValues FieldValuesAsText => new FieldStringValues(Ctx, FieldValues.ToDictionary(kv => kv.Key, kv => (object)Values.AsText(kv.Value), StringComparer.OrdinalIgnoreCase));

        public object this[string fieldName]
        {
            get
            {
                if (pending.TryGetValue(fieldName, out var p)) return p;
                return Data.Values.TryGetValue(fieldName, out var t) ? Values.Read(ParentList.Data, fieldName, t) : null;
            }
            set => pending[fieldName] = value;
        }

        public File File => FileSystemObjectType == FileSystemObjectType.File && ParentList.Data.IsLibrary ? new File(Ctx, ParentList.ParentWeb, ParentList, () => find()) : new File(Ctx, ParentList.ParentWeb, ParentList, () => null);
        public Folder Folder => new Folder(Ctx, ParentList.ParentWeb, ParentList, (string)Data.Values["FileRef"]);
        public ListItemVersionCollection Versions => new ListItemVersionCollection(Ctx, this);
        public ContentType ContentType => new ContentType(Ctx, (string)Data.Values["ContentTypeId"]);
        public AttachmentCollection AttachmentFiles => new AttachmentCollection(Ctx, this);

        public void ParseAndSetFieldValue(string fieldName, string value) => pending[fieldName] = value;

        public void Update() => Save(true, true);
        public void SystemUpdate() => Save(false, false);
        public void UpdateOverwriteVersion() => Save(true, false);

        /// <summary>Writes the values set since the last save; stamps Modified/Editor and adds a version when asked.</summary>
        void Save(bool stamp, bool newVersion)
        {
            var values = new Dictionary<string, object>(pending, StringComparer.OrdinalIgnoreCase);
            pending.Clear();
            Ctx.Queue(() =>
            {
                var list = ParentList.Data;
                bool isNew = IsNew;
                var item = isNew ? created : Data;
                foreach (var kv in values)
                {
                    var field = list.Fields.FirstOrDefault(f => string.Equals(f.InternalName, kv.Key, StringComparison.OrdinalIgnoreCase));
                    if (field == null)
                        throw new ArgumentException($"Column '{kv.Key}' does not exist. It may have been deleted by another user.");
                    if (field.ReadOnlyField && !isNew && !(kv.Key == "Modified" || kv.Key == "Editor" || kv.Key == "Created" || kv.Key == "Author"))
                        continue;
                    item.Values[field.InternalName] = Values.Write(Ctx.SiteData, list, field, kv.Value);
                }
                if (!isNew && list.IsLibrary && values.ContainsKey("FileLeafRef")) RenameInLibrary(list, item);
                var now = DateTime.UtcNow;
                if (isNew)
                {
                    item.Id = list.NextId++;
                    SiteStore.CompleteItem(list, item, folderUrl);
                    if (!values.ContainsKey("Created")) item.Values["Created"] = now;
                    if (!values.ContainsKey("Modified")) item.Values["Modified"] = item.Values["Created"];
                    list.Items.Add(item);
                }
                else if (stamp)
                {
                    if (!values.ContainsKey("Modified")) item.Values["Modified"] = now;
                    // Update always stamps Editor as the fixed System Account principal with id
                    // 1073741823, not the user of the context, whereas SharePoint records the
                    // calling user.
                    if (!values.ContainsKey("Editor")) item.Values["Editor"] = JObject.FromObject(new { LookupId = 1073741823, LookupValue = "System Account" });
                }
                if (isNew || newVersion || item.Versions.Count == 0)
                {
                    // without versioning an item stays at 1.0; with it, each new version is the next major one
                    var label = isNew || !list.EnableVersioning ? "1.0" : (int.Parse(((string)item.Values["_UIVersionString"]).Split('.')[0], CultureInfo.InvariantCulture) + 1) + ".0";
                    if (!list.EnableVersioning) item.Versions.Clear();
                    item.Values["_UIVersionString"] = label;
                    item.Versions.Add(new VersionData { VersionLabel = label, VersionId = (int)(decimal.Parse(label, CultureInfo.InvariantCulture) * 512), Created = now, CreatedById = 1073741823, Values = new Dictionary<string, JToken>(item.Values.ToDictionary(k => k.Key, k => k.Value.DeepClone()), StringComparer.OrdinalIgnoreCase), Content = item.Content });
                }
                else if (item.Versions.Count > 0)
                    item.Versions[item.Versions.Count - 1].Values = item.Values.ToDictionary(k => k.Key, k => k.Value.DeepClone(), StringComparer.OrdinalIgnoreCase);
                item.Values["owshiddenversion"] = (int)item.Values["owshiddenversion"] + (isNew ? 0 : 1);
                list.LastItemModifiedDate = now;
                SiteStore.Log(Ctx.SiteData, isNew ? "Add" : "Update", "Item", ParentList.ParentWeb.Id, list.Id, item.Id, Guid.Parse((string)item.Values["UniqueId"]));
            });
        }

        public void DeleteObject() => Ctx.Queue(() =>
        {
            var list = ParentList.Data;
            var item = Data;
            var prefix = (string)item.Values["FileRef"] + "/";
            list.Items.RemoveAll(i => i == item || ((string)i.Values["FileRef"]).StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            SiteStore.Log(Ctx.SiteData, "DeleteObject", "Item", ParentList.ParentWeb.Id, list.Id, item.Id, Guid.Parse((string)item.Values["UniqueId"]));
        });

        /// <summary>
        /// SharePoint moves the item to the recycle bin and returns that entry's id; this deletes
        /// the item outright through DeleteObject and returns a new random Guid that refers to
        /// nothing.
        /// </summary>
        public ClientResult<Guid> Recycle() { DeleteObject(); return new ClientResult<Guid>(Guid.NewGuid()); }

        public IList<ListItemFormUpdateValue> ValidateUpdateListItem(IList<ListItemFormUpdateValue> formValues, bool bNewDocumentUpdate, string checkInComment)
        {
            foreach (var v in formValues) this[v.FieldName] = v.FieldValue;
            Save(true, bNewDocumentUpdate == false);
            // Every field is always reported with HasException false, and checkInComment is
            // ignored; SharePoint validates each value and returns its error message in the
            // result.
            return formValues.Select(v => new ListItemFormUpdateValue { FieldName = v.FieldName, FieldValue = v.FieldValue, HasException = false }).ToList();
        }
    }

    public class FieldStringValues : ClientObject
    {
        internal FieldStringValues(ClientContext ctx, Dictionary<string, object> values) : base(ctx) { FieldValues = values; }
        public Dictionary<string, object> FieldValues { get; }
        public string this[string fieldName] => FieldValues.TryGetValue(fieldName, out var v) ? (string)v : null;
    }

    public partial class ListItemFormUpdateValue
    {
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
        public bool HasException { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class FieldLookupValue : ClientValueObject
    {
        public FieldLookupValue() { }

        /// <summary>Reads LookupId and LookupValue from a JSON object.</summary>
        public override void FromJson(JsonReader reader)
        {
            var o = JObject.Parse(reader.ReadToEnd());
            LookupId = (int?)o["LookupId"] ?? 0;
            LookupValue = (string)o["LookupValue"];
            if (this is FieldUserValue u) u.Email = (string)o["Email"];
        }
        public int LookupId { get; set; }
        public string LookupValue { get; internal set; }
    }

    public class FieldUserValue : FieldLookupValue
    {
        public string Email { get; internal set; }
    }

    public class FieldUrlValue
    {
        public string Url { get; set; }
        public string Description { get; set; }
    }

    /// <summary>Conversion between the JSON of the store and the values the client library hands out.</summary>
    internal static class Values
    {
        internal static FieldData Field(ListData list, string name) => list.Fields.FirstOrDefault(f => string.Equals(f.InternalName, name, StringComparison.OrdinalIgnoreCase));

        public static object Read(ListData list, string name, JToken t)
        {
            if (t == null || t.Type == JTokenType.Null) return null;
            var type = Field(list, name)?.Type ?? "";
            switch (t)
            {
                case JObject o when o["LookupId"] != null:
                    return type.StartsWith("User") || o["Email"] != null
                        ? new FieldUserValue { LookupId = (int)o["LookupId"], LookupValue = (string)o["LookupValue"], Email = (string)o["Email"] }
                        : new FieldLookupValue { LookupId = (int)o["LookupId"], LookupValue = (string)o["LookupValue"] };
                case JObject o when o["Url"] != null:
                    return new FieldUrlValue { Url = (string)o["Url"], Description = (string)o["Description"] };
                case JObject o when o["TermGuid"] != null:
                    return new TaxonomyFieldValue { Label = (string)o["Label"], TermGuid = (string)o["TermGuid"], WssId = (int?)o["WssId"] ?? -1 };
                case JObject o:
                    return o.ToString(Newtonsoft.Json.Formatting.None);
                case JArray a:
                    if (type == "LookupMulti") return a.Select(x => (FieldLookupValue)Read(list, "", x)).ToArray();
                    if (type == "UserMulti") return a.Select(x => { var o = (JObject)x; return new FieldUserValue { LookupId = (int)o["LookupId"], LookupValue = (string)o["LookupValue"], Email = (string)o["Email"] }; }).ToArray();
                    if (type == "TaxonomyFieldTypeMulti") return new TaxonomyFieldValueCollection(null, a.Select(x => (TaxonomyFieldValue)Read(list, "", x)));
                    return a.Select(x => (string)x).ToArray();
            }
            var v = (JValue)t;
            switch (type)
            {
                case "Number": case "Currency": return Convert.ToDouble(v.Value, CultureInfo.InvariantCulture);
                case "Counter": case "Integer": return Convert.ToInt32(v.Value, CultureInfo.InvariantCulture);
                case "Boolean": return v.Type == JTokenType.Boolean ? (bool)v : (string)v == "1" || string.Equals((string)v, "true", StringComparison.OrdinalIgnoreCase);
                case "DateTime": return v.Type == JTokenType.Date ? ((DateTime)v).ToUniversalTime() : DateTime.Parse((string)v, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                case "Guid": return new Guid((string)v);
            }
            if (v.Type == JTokenType.Date) return ((DateTime)v).ToUniversalTime();
            if (name == "FSObjType") return Convert.ToString(v.Value, CultureInfo.InvariantCulture);   // "0" or "1", as the server gives it
            if (v.Type == JTokenType.Integer) return (int)(long)v.Value == (long)v.Value ? (object)(int)(long)v.Value : v.Value;
            return v.Value;
        }

        public static JToken Write(SiteData site, ListData list, FieldData field, object value)
        {
            if (value == null) return JValue.CreateNull();
            var type = field.Type;
            switch (value)
            {
                case FieldUserValue u: return User(site, u.LookupId, u.LookupValue);
                case FieldLookupValue l: return Lookup(site, field, l.LookupId);
                case FieldUrlValue u: return JObject.FromObject(new { u.Url, u.Description });
                case TaxonomyFieldValue tv: return JObject.FromObject(new { tv.Label, tv.TermGuid, tv.WssId });
                case TaxonomyFieldValueCollection tc: return new JArray(tc.Select(x => Write(site, list, field, x)));
                case DateTime d: return new JValue(d.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(d, DateTimeKind.Utc) : d.ToUniversalTime());
                case string s when s.Length == 0 && type != "Text" && type != "Note": return JValue.CreateNull();
                case string s when s.StartsWith("[") && type.StartsWith("User"):
                    // people values of form updates: [{"Key": login}] (or the user's id / e-mail)
                    var people = JArray.Parse(s).Select(p => User(site, FindPrincipal(site, p), null)).Where(p => (int)p["LookupId"] > 0).ToList();
                    return type == "UserMulti" ? (JToken)new JArray(people) : people.FirstOrDefault() ?? JValue.CreateNull();
                case string s when type == "Lookup" || type == "User":
                    var id = ParseId(s);
                    if (id > 0) return type == "User" ? User(site, id, null) : Lookup(site, field, id);
                    if (type == "User") { var p = site.Principals.FirstOrDefault(x => string.Equals(x.LoginName, s, StringComparison.OrdinalIgnoreCase) || string.Equals(x.Email, s, StringComparison.OrdinalIgnoreCase)); if (p != null) return User(site, p.Id, null); }
                    return JValue.CreateNull();
                case string s when type == "Number" || type == "Currency": return new JValue(double.Parse(s, CultureInfo.InvariantCulture));
                case string s when type == "Integer": return new JValue(int.Parse(s, CultureInfo.InvariantCulture));
                case string s when type == "DateTime": return new JValue(DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal));
                case string s when type == "Boolean": return new JValue(s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(s, "yes", StringComparison.OrdinalIgnoreCase));
                case string[] a when type == "MultiChoice": return new JArray(a);
                case string s when type == "MultiChoice": return new JArray(s.Split(new[] { s.Contains(";#") ? ";#" : ";" }, StringSplitOptions.RemoveEmptyEntries));
                case string s when type == "LookupMulti": return new JArray(s.Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries).Where((x, i) => i % 2 == 0).Select(x => Lookup(site, field, int.Parse(x))));
                case string s when type == "URL": var parts = s.Split(new[] { ", " }, 2, StringSplitOptions.None); return JObject.FromObject(new { Url = parts[0], Description = parts.Length > 1 ? parts[1] : parts[0] });
                case int i when type == "Lookup": return Lookup(site, field, i);
                case int i when type == "User": return User(site, i, null);
                case System.Collections.IEnumerable e when !(value is string): return new JArray(e.Cast<object>().Select(x => Write(site, list, field, x)));
            }
            if (type == "Number" || type == "Currency") return new JValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            return JToken.FromObject(value);
        }

        static int FindPrincipal(SiteData site, JToken p)
        {
            var key = (string)p["Key"] ?? (string)p["Email"];
            var id = (int?)p["UserId"] ?? 0;
            var found = site.Principals.FirstOrDefault(x => x.Id == id && id > 0)
                ?? site.Principals.FirstOrDefault(x => key != null && (string.Equals(x.LoginName, key, StringComparison.OrdinalIgnoreCase) || string.Equals(x.Email, key, StringComparison.OrdinalIgnoreCase)));
            return found?.Id ?? 0;
        }

        static int ParseId(string s)
        {
            var head = s.Split(';')[0];
            return int.TryParse(head, out var id) ? id : 0;
        }

        static JToken User(SiteData site, int id, string name)
        {
            var p = site.Principals.FirstOrDefault(x => x.Id == id);
            return JObject.FromObject(new { LookupId = id, LookupValue = p?.Title ?? name, Email = p?.Email ?? "" });
        }

        static JToken Lookup(SiteData site, FieldData field, int id)
        {
            string value = null;
            if (Guid.TryParse(field.LookupList, out var listId))
            {
                var list = site.Webs.SelectMany(w => w.Lists).FirstOrDefault(l => l.Id == listId);
                var item = list?.Items.FirstOrDefault(i => i.Id == id);
                if (item != null && item.Values.TryGetValue(field.LookupField ?? "Title", out var t)) value = (string)t;
            }
            return JObject.FromObject(new { LookupId = id, LookupValue = value });
        }

        public static string AsText(object v)
        {
            switch (v)
            {
                case null: return "";
                case FieldUserValue u: return u.LookupValue;
                case FieldLookupValue l: return l.LookupValue;
                case FieldUrlValue u: return u.Url + ", " + u.Description;
                case DateTime d: return d.ToString("M/d/yyyy h:mm tt", CultureInfo.InvariantCulture);
                case bool b: return b ? "Yes" : "No";
                case string s: return s;
                case System.Collections.IEnumerable e: return string.Join("; ", e.Cast<object>().Select(AsText));
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
            }
            return v.ToString();
        }
    }
}
