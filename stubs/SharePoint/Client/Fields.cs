// Stand-in for Microsoft.SharePoint.Client Field, its typed subclasses, FieldCollection, ContentType and View.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.SharePoint.Client.StandIn;

namespace Microsoft.SharePoint.Client
{
    public enum FieldType { Invalid, Integer, Text, Note, DateTime, Counter, Choice, Lookup, Boolean, Number, Currency, URL, Computed, Threading, Guid, MultiChoice, GridChoice, Calculated, File, Attachments, User, Recurrence, CrossProjectLink, ModStat, Error, ContentTypeId, PageSeparator, ThreadIndex, WorkflowStatus, AllDayEvent, WorkflowEventType, Geolocation, OutcomeChoice, Location, Thumbnail, MaxItems, UserMulti, LookupMulti }
    /// <summary>
    /// Only two of the library's options exist here; AddToDefaultContentType, AddToAllContentTypes,
    /// AddFieldToDefaultView and AddFieldCheckDisplayName are absent.
    /// </summary>
    public enum AddFieldOptions { DefaultValue = 0, AddFieldInternalNameHint = 8 }
    public enum DateTimeFieldFormatType { DateOnly, DateTime }

    public class FieldCollection : ClientObjectCollection<Field>
    {
        readonly List<FieldData> data;
        readonly List list;
        readonly Web web;
        internal FieldCollection(ClientContext ctx, List<FieldData> data, List list, Web web) : base(ctx, () => data.ToList().Select(d => Field.Of(ctx, d, list, web))) { this.data = data; this.list = list; this.web = web; }

        public Field GetByInternalNameOrTitle(string strName) => new Field(Ctx, () => data.FirstOrDefault(f => string.Equals(f.InternalName, strName, StringComparison.OrdinalIgnoreCase)) ?? data.FirstOrDefault(f => string.Equals(f.Title, strName, StringComparison.OrdinalIgnoreCase)), list, web, strName);

        /// <summary>
        /// addToDefaultView is ignored here, while the library adds the field to the list's default
        /// view when it is true.
        /// </summary>
        public Field AddFieldAsXml(string schemaXml, bool addToDefaultView, AddFieldOptions options)
        {
            var x = XElement.Parse(schemaXml);
            string A(string n) => (string)x.Attribute(n);
            var f = new FieldData
            {
                InternalName = A("StaticName") ?? A("Name") ?? A("DisplayName"),
                Title = A("DisplayName") ?? A("Name"),
                Type = A("Type") ?? "Text",
                Required = A("Required") == "TRUE",
                Hidden = A("Hidden") == "TRUE",
                Group = A("Group"),
                LookupList = A("List"),
                LookupField = A("ShowField") ?? "Title",
                Choices = x.Descendants("CHOICE").Select(c => c.Value).ToArray(),
                DefaultValue = (string)x.Element("Default"),
                Formula = (string)x.Element("Formula"),
                SchemaXml = schemaXml,
            };
            f.Id = Guid.TryParse(A("ID"), out var id) ? id : Guid.NewGuid();
            if (A("Mult") == "TRUE" && (f.Type == "Lookup" || f.Type == "User")) f.Type += "Multi";
            // With or without AddFieldInternalNameHint, the internal name comes out as Name
            // whenever StaticName is absent. SharePoint without the hint derives it from
            // DisplayName instead.
            if ((options & AddFieldOptions.AddFieldInternalNameHint) == 0 && A("DisplayName") != null && A("StaticName") == null) f.InternalName = A("Name") ?? f.InternalName;
            Ctx.Queue(() =>
            {
                if (data.Any(d => string.Equals(d.InternalName, f.InternalName, StringComparison.OrdinalIgnoreCase)))
                    throw new ServerException($"A duplicate field name \"{f.InternalName}\" was found.");
                data.Add(f);
                SiteStore.Log(Ctx.SiteData, "Add", "Field", web.Id, list == null ? Guid.Empty : list.Id);
            });
            return Field.Of(Ctx, f, list, web);
        }
    }

    public class Field : ClientObject
    {
        readonly Func<FieldData> find;
        readonly string name;
        internal Field(ClientContext ctx, Func<FieldData> find, List list, Web web, string name) : base(ctx) { this.find = find; ParentList = list; ParentWeb = web; this.name = name; }
        internal static Field Of(ClientContext ctx, FieldData d, List list, Web web)
        {
            Func<FieldData> f = () => d;
            var n = d.InternalName;
            switch (d.Type)
            {
                case "Text": return new FieldText(ctx, f, list, web, n);
                case "Note": return new FieldMultiLineText(ctx, f, list, web, n);
                case "Number": return new FieldNumber(ctx, f, list, web, n);
                case "Currency": return new FieldCurrency(ctx, f, list, web, n);
                case "DateTime": return new FieldDateTime(ctx, f, list, web, n);
                case "URL": return new FieldUrl(ctx, f, list, web, n);
                case "Choice": return new FieldChoice(ctx, f, list, web, n);
                case "MultiChoice": return new FieldMultiChoice(ctx, f, list, web, n);
                case "Calculated": return new FieldCalculated(ctx, f, list, web, n);
                case "Lookup": case "LookupMulti": return n == "FileRef" || n == "FileDirRef" || n == "FSObjType" || n == "UniqueId" ? new Field(ctx, f, list, web, n) : new FieldLookup(ctx, f, list, web, n);
                case "User": case "UserMulti": return new FieldUser(ctx, f, list, web, n);
                case "TaxonomyFieldType": case "TaxonomyFieldTypeMulti": return new Taxonomy.TaxonomyField(ctx, f, list, web, n);
            }
            return new Field(ctx, f, list, web, n);
        }
        internal FieldData Data => find() ?? throw new ServerException($"Column '{name}' does not exist. It may have been deleted by another user.", "System.ArgumentException", -2147024809);
        internal List ParentList { get; }
        internal Web ParentWeb { get; }
        internal override bool IsNull => find() == null;
        internal override void Validate() { if (Loaded) { var d = Data; } }

        public Guid Id => Data.Id;
        public string InternalName => Data.InternalName;
        /// <summary>
        /// These setters change the store at once, with no Update or ExecuteQuery. In the library a
        /// change is sent only by Field.Update and ExecuteQuery.
        /// </summary>
        public string Title { get => Data.Title; set => Data.Title = value; }
        public string TypeAsString { get => Data.Type; set => Data.Type = value; }
        public FieldType FieldTypeKind
        {
            get
            {
                var t = Data.Type.EndsWith("Multi") && (Data.Type.StartsWith("Lookup") || Data.Type.StartsWith("User")) ? Data.Type.Substring(0, Data.Type.Length - 5) : Data.Type;
                return Enum.TryParse<FieldType>(t, out var k) ? k : FieldType.Invalid;
            }
            set => Data.Type = value.ToString();
        }
        public bool ReadOnlyField { get => Data.ReadOnlyField; set => Data.ReadOnlyField = value; }
        public bool Hidden { get => Data.Hidden; set => Data.Hidden = value; }
        public string ClientSideComponentProperties { get => Data.ClientSideComponentProperties; set => Data.ClientSideComponentProperties = value; }
        public string SchemaXml
        {
            get => Data.SchemaXml ?? $"<Field ID=\"{{{Id}}}\" Name=\"{InternalName}\" StaticName=\"{InternalName}\" DisplayName=\"{Title}\" Type=\"{TypeAsString}\"" + (Data.LookupList != null ? $" List=\"{Data.LookupList}\" ShowField=\"{Data.LookupField}\"" : "") + " />";
            set => Data.SchemaXml = value;
        }
    }

    public class FieldText : Field { internal FieldText(ClientContext c, Func<FieldData> f, List l, Web w, string n) : base(c, f, l, w, n) { } }
    public class FieldMultiLineText : Field
    {
        internal FieldMultiLineText(ClientContext c, Func<FieldData> f, List l, Web w, string n) : base(c, f, l, w, n) { }
    }
    public class FieldNumber : Field { internal FieldNumber(ClientContext c, Func<FieldData> f, List l, Web w, string n) : base(c, f, l, w, n) { } }
    public class FieldCurrency : FieldNumber { internal FieldCurrency(ClientContext c, Func<FieldData> f, List l, Web w, string n) : base(c, f, l, w, n) { } }
    public class FieldDateTime : Field { internal FieldDateTime(ClientContext c, Func<FieldData> f, List l, Web w, string n) : base(c, f, l, w, n) { } public DateTimeFieldFormatType DisplayFormat { get => (DateTimeFieldFormatType)Data.DisplayFormat; set => Data.DisplayFormat = (int)value; } }
    public class FieldUrl : Field { internal FieldUrl(ClientContext c, Func<FieldData> f, List l, Web w, string n) : base(c, f, l, w, n) { } }
    public class FieldMultiChoice : Field { internal FieldMultiChoice(ClientContext c, Func<FieldData> f, List l, Web w, string n) : base(c, f, l, w, n) { } }
    public class FieldChoice : FieldMultiChoice { internal FieldChoice(ClientContext c, Func<FieldData> f, List l, Web w, string n) : base(c, f, l, w, n) { } }
    public class FieldCalculated : Field { internal FieldCalculated(ClientContext c, Func<FieldData> f, List l, Web w, string n) : base(c, f, l, w, n) { } }
    public partial class FieldLookup : Field
    {
        internal FieldLookup(ClientContext c, Func<FieldData> f, List l, Web w, string n) : base(c, f, l, w, n) { }
        public string LookupList { get => Data.LookupList; set => Data.LookupList = value; }
        public string LookupField { get => Data.LookupField; set => Data.LookupField = value; }
        public Guid LookupWebId { get; set; }
        public bool AllowMultipleValues
        {
            get => Data.Type.EndsWith("Multi");
            set { var b = Data.Type.EndsWith("Multi") ? Data.Type.Substring(0, Data.Type.Length - 5) : Data.Type; Data.Type = value ? b + "Multi" : b; }
        }
        public string PrimaryFieldId { get; set; }
    }
    public class FieldUser : FieldLookup
    {
        internal FieldUser(ClientContext c, Func<FieldData> f, List l, Web w, string n) : base(c, f, l, w, n) { }
    }

    public static class FieldCasting
    {
        internal static T Cast<T>(Field f) where T : ClientObject
            => (T)Activator.CreateInstance(typeof(T), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { f.Ctx, (Func<FieldData>)(() => f.Data), f.ParentList, f.ParentWeb, f.InternalName }, null);
    }

    public class ContentTypeCollection : ClientObjectCollection<ContentType>
    {
        /// <summary>
        /// The IDs are fixed and Name is guessed from their prefix. The library returns the content
        /// types really on the web or list, and the list copies have longer IDs.
        /// </summary>
        internal ContentTypeCollection(ClientContext ctx, List list) : base(ctx, () => (list == null ? new[] { "0x01", "0x0101", "0x0120" } : new[] { list.Data.IsLibrary ? "0x0101" : "0x01", "0x0120" }).Select(i => new ContentType(ctx, i))) { }
    }

    public class ContentTypeId
    {
        public ContentTypeId(string id) { StringValue = id; }
        public string StringValue { get; }
        public override string ToString() => StringValue;
    }

    public class ContentType : ClientObject
    {
        internal ContentType(ClientContext ctx, string id) : base(ctx) { Id = new ContentTypeId(id); }
        public ContentTypeId Id { get; }
        public string Name => Id.StringValue.StartsWith("0x0120") ? "Folder" : Id.StringValue.StartsWith("0x0101") ? "Document" : "Item";
    }

    public class ViewCollection : ClientObjectCollection<View>
    {
        /// <summary>
        /// This always gives one view, titled All Items and carrying the list's own Id. The library
        /// returns the list's actual views, each with its own Id.
        /// </summary>
        internal ViewCollection(ClientContext ctx, List list) : base(ctx, () => new[] { new View(ctx, list) }) { }
    }

    public partial class View : ClientObject
    {
        readonly List list;
        internal View(ClientContext ctx, List list) : base(ctx) { this.list = list; }
        public Guid Id => list.Id;
        public string Title => "All Items";
        public string ServerRelativeUrl => list.DefaultViewUrl;
        /// <summary>
        /// ViewQuery and RowLimit live on this object only, so a change is lost with it; the
        /// library saves them through View.Update.
        /// </summary>
        public string ViewQuery { get; set; } = "";
        public uint RowLimit { get; set; } = 30;
        public ViewFieldCollection ViewFields => new ViewFieldCollection(Ctx, list);
    }

    public class ViewFieldCollection : ClientObjectCollection<Field>
    {
        /// <summary>
        /// This gives every field that is not hidden, not the fields chosen for the view as in the
        /// library.
        /// </summary>
        internal ViewFieldCollection(ClientContext ctx, List list) : base(ctx, () => list.Fields.Where(f => !f.Hidden)) { }
    }
}
