// Stand-in for Microsoft.SharePoint.Client List, ListCollection, ListItem, ListItemCollection, CamlQuery and
// list item versions, over the JSON store. Item values are kept as JSON and read back as the client types
// (FieldLookupValue, FieldUserValue, FieldUrlValue, DateTime, double, string[] ...).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.StandIn;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Each List and ListItem finds its data through a function every time a property is read, so
    /// it shows the store's current state and throws once its target is gone. ListItemCollection
    /// runs its query on first enumeration and keeps the same item objects when loaded again.
    /// </summary>
    public enum BaseType { GenericList = 0, DocumentLibrary = 1 }
    public enum ListTemplateType { DocumentLibrary = 101 }
    public enum FileSystemObjectType { File = 0, Folder = 1 }

    public class ListCollection : ClientObjectCollection<List>
    {
        readonly Web web;
        internal Web Web => web;
        internal ListCollection(ClientContext ctx, Web web) : base(ctx, () => web.Data.Lists.ToList().Select(l => new List(ctx, web, () => l, l.Title))) { this.web = web; }
        public List GetByTitle(string title) => new List(Ctx, web, () => web.Data.Lists.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase)), title);
        public List GetById(Guid id) => new List(Ctx, web, () => web.Data.Lists.FirstOrDefault(l => l.Id == id), id.ToString());
        public List Add(ListCreationInformation parameters)
        {
            var data = new ListData { Title = parameters.Title, Description = parameters.Description, BaseTemplate = parameters.TemplateType == 0 ? 100 : parameters.TemplateType };
            data.Url = web.ServerRelativeUrl.TrimEnd('/') + "/" + (data.IsLibrary ? "" : "Lists/") + (parameters.Url ?? parameters.Title).Trim('/').Replace(" ", "");
            Ctx.Queue(() =>
            {
                if (web.Data.Lists.Any(l => string.Equals(l.Title, data.Title, StringComparison.OrdinalIgnoreCase)))
                    throw new ServerException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.");
                web.Data.Lists.Add(data);
                SiteStore.Complete(Ctx.SiteData);
                SiteStore.Log(Ctx.SiteData, "Add", "List", web.Id, data.Id);
            });
            return new List(Ctx, web, () => data, data.Title);
        }
        /// <summary>The user information list: one item per site user (ID = user id), kept in step with the site's users.</summary>
        internal List EnsureUserInformationList()
        {
            var data = web.Data.Lists.FirstOrDefault(l => l.BaseTemplate == 112);
            if (data == null)
            {
                data = new ListData { Title = "User Information List", BaseTemplate = 112, Url = web.ServerRelativeUrl.TrimEnd('/') + "/_catalogs/users", Hidden = true };
                data.Fields.Add(new FieldData { InternalName = "EMail", Type = "Text" });
                data.Fields.Add(new FieldData { InternalName = "Name", Type = "Text" });
                data.Fields.Add(new FieldData { InternalName = "IsSiteAdmin", Type = "Boolean" });
                web.Data.Lists.Add(data);
            }
            foreach (var p in Ctx.SiteData.Principals.Where(p => !p.IsGroup))
            {
                var item = data.Items.FirstOrDefault(i => i.Id == p.Id);
                if (item == null) data.Items.Add(item = new ItemData { Id = p.Id });
                item.Values["Title"] = p.Title;
                item.Values["EMail"] = p.Email;
                item.Values["Name"] = p.LoginName;
                item.Values["IsSiteAdmin"] = p.IsSiteAdmin;
            }
            SiteStore.Complete(Ctx.SiteData);
            return new List(Ctx, web, () => data, data.Title);
        }
    }

    public class ListCreationInformation
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public int TemplateType { get; set; }
    }

    public partial class List : SecurableObject
    {
        readonly Func<ListData> find;
        readonly string name;
        internal List(ClientContext ctx, Web web, Func<ListData> find, string name) : base(ctx) { ParentWeb = web; this.find = find; this.name = name; }
        internal ListData Data => find() ?? throw new ServerException($"List '{name}' does not exist at site with URL '{Ctx.Url}'.", "System.ArgumentException", -2147024809);
        internal override bool IsNull => find() == null;
        internal override void Validate() { if (Loaded) { var d = Data; } }
        internal override List<RoleAssignmentData> Assignments => Data.RoleAssignments;
        internal override bool Unique { get => Data.HasUniqueRoleAssignments; set => Data.HasUniqueRoleAssignments = value; }

        public Web ParentWeb { get; }
        public Guid Id => Data.Id;
        public string Title { get => Data.Title; set => Data.Title = value; }
        public BaseType BaseType => Data.IsLibrary ? BaseType.DocumentLibrary : BaseType.GenericList;
        public bool EnableVersioning { get => Data.EnableVersioning; set => Data.EnableVersioning = value; }
        /// <summary>
        /// This flag is held only on this List object and is never written to the list's data, so
        /// another List object for the same list always reports true; SharePoint stores the setting
        /// on the list itself.
        /// </summary>
        public bool EnableFolderCreation { get; set; } = true;
        public int ItemCount => Data.Items.Count;
        public DateTime LastItemModifiedDate => Data.LastItemModifiedDate;
        public string DefaultViewUrl => Data.Url + (Data.IsLibrary ? "/Forms/AllItems.aspx" : "/AllItems.aspx");
        public string DefaultDisplayFormUrl => Data.Url + (Data.IsLibrary ? "/Forms/DispForm.aspx" : "/DispForm.aspx");
        public string DefaultEditFormUrl => Data.Url + (Data.IsLibrary ? "/Forms/EditForm.aspx" : "/EditForm.aspx");
        public string DefaultNewFormUrl => Data.Url + (Data.IsLibrary ? "/Forms/Upload.aspx" : "/NewForm.aspx");
        public FieldCollection Fields => new FieldCollection(Ctx, Data.Fields, this, ParentWeb);
        public Folder RootFolder => new Folder(Ctx, ParentWeb, this, Data.Url);
        public ViewCollection Views => new ViewCollection(Ctx, this);
        public ContentTypeCollection ContentTypes => new ContentTypeCollection(Ctx, this);
        public UserCustomActionCollection UserCustomActions => new UserCustomActionCollection(Ctx, Data.CustomActions);
        public EventReceiverDefinitionCollection EventReceivers => new EventReceiverDefinitionCollection(Ctx, Data.EventReceivers);

        public ListItemCollection GetItems(CamlQuery query) => new ListItemCollection(Ctx, this, query);
        public ListItem GetItemById(int id) => new ListItem(Ctx, this, () => Data.Items.FirstOrDefault(i => i.Id == id));
        public ListItem GetItemById(string id) => GetItemById(int.Parse(id));

        public ListItem AddItem(ListItemCreationInformation parameters)
        {
            var folder = parameters?.FolderUrl;
            if (folder != null && !folder.StartsWith("/")) folder = Data.Url + "/" + folder.Trim('/');
            var data = new ItemData();
            if (parameters?.UnderlyingObjectType == FileSystemObjectType.Folder)
            {
                data.Values["FSObjType"] = 1;
                data.Values["FileLeafRef"] = parameters.LeafName;
                data.Values["Title"] = parameters.LeafName;
            }
            return new ListItem(Ctx, this, data, folder?.TrimEnd('/'));
        }

        public ChangeCollection GetChanges(ChangeQuery query) => new ChangeCollection(Ctx, Changes.Read(Ctx.SiteData, query, ParentWeb.Id, Data.Id));
    }

    public class ListItemCreationInformation
    {
        public string FolderUrl { get; set; }
        public string LeafName { get; set; }
        public FileSystemObjectType UnderlyingObjectType { get; set; }
    }

    public class CamlQuery
    {
        public string ViewXml { get; set; }
        public string FolderServerRelativeUrl { get; set; }
        public ListItemCollectionPosition ListItemCollectionPosition { get; set; }
        public bool DatesInUtc { get; set; } = true;
    }

    public class ListItemCollectionPosition
    {
        public string PagingInfo { get; set; }
    }

    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        readonly List list;
        List<ListItem> results;
        ListItemCollectionPosition next;

        internal ListItemCollection(ClientContext ctx, List list, CamlQuery query) : base(ctx, null)
        {
            this.list = list;
            Query = query;
        }
        internal CamlQuery Query { get; }

        List<ListItem> Results
        {
            get
            {
                if (results == null)
                {
                    var page = Caml.Run(list, Query, out next);
                    results = page.Select(i => new ListItem(Ctx, list, i)).ToList();
                }
                return results;
            }
        }

        internal override IEnumerable<ListItem> Source => Results;
        public ListItemCollectionPosition ListItemCollectionPosition { get { var r = Results; return next; } }
        /// <summary>Loaded again: the page is read again, and an item the collection already held stays the same
        /// object (as the client library fills a loaded collection's items in place), so callers may key by item.</summary>
        internal override void Validate()
        {
            var before = results;
            results = null;
            results = Results.Select(i => before?.FirstOrDefault(b => b.Id == i.Id) ?? i).ToList();
        }
    }

    public class ListItemVersionCollection : ClientObjectCollection<ListItemVersion>
    {
        internal ListItemVersionCollection(ClientContext ctx, ListItem item) : base(ctx, () => item.Data.Versions.AsEnumerable().Reverse().Select(v => new ListItemVersion(ctx, item, v))) { }
    }

    public class ListItemVersion : ClientObject
    {
        readonly ListItem item;
        readonly VersionData v;
        internal ListItemVersion(ClientContext ctx, ListItem item, VersionData v) : base(ctx) { this.item = item; this.v = v; }
        public int VersionId => v.VersionId;
        public string VersionLabel => v.VersionLabel;
        public DateTime Created => v.Created;
        public bool IsCurrentVersion => item.Data.Versions.LastOrDefault() == v;
        public Dictionary<string, object> FieldValues => v.Values.ToDictionary(kv => kv.Key, kv => Values.Read(item.ParentList.Data, kv.Key, kv.Value), StringComparer.OrdinalIgnoreCase);
    }

    public class FileVersion : ClientObject
    {
        readonly VersionData v;
        internal FileVersion(ClientContext ctx, VersionData v) : base(ctx) { this.v = v; }
        public int ID => v.VersionId;
        public ClientResult<System.IO.Stream> OpenBinaryStream() => new ClientResult<System.IO.Stream>(new System.IO.MemoryStream(v.Content == null ? new byte[0] : Convert.FromBase64String(v.Content)));
    }

    public class FileVersionCollection : ClientObjectCollection<FileVersion>
    {
        internal FileVersionCollection(ClientContext ctx, ListItem item) : base(ctx, () => item.Data.Versions.Take(Math.Max(0, item.Data.Versions.Count - 1)).Select(v => new FileVersion(ctx, v))) { }
        public FileVersion GetById(int versionid) => this.FirstOrDefault(v => v.ID == versionid);
    }
}
