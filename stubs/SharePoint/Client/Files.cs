// Stand-in for Microsoft.SharePoint.Client Folder, File, their collections, attachments and the binary
// helper File.OpenBinaryDirect. Folders and documents are items of the store's lists;
// document bytes are kept base64 in the item.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client.StandIn;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public class Folder : ClientObject
    {
        readonly Web web;
        readonly List list;
        internal Folder(ClientContext ctx, Web web, List list, string url) : base(ctx) { this.web = web; this.list = list; ServerRelativeUrl = url.TrimEnd('/'); }

        internal static Folder Find(ClientContext ctx, Web web, string url)
        {
            if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase)) url = new Uri(url).AbsolutePath;
            url = Uri.UnescapeDataString(url).TrimEnd('/');
            if (!url.StartsWith("/")) url = web.ServerRelativeUrl.TrimEnd('/') + "/" + url;
            var l = ListOf(web, url);
            return new Folder(ctx, web, l == null ? null : new List(ctx, web, () => l, l.Title), url);
        }

        internal static ListData ListOf(Web web, string url) => web.Data.Lists.Where(l => (url + "/").StartsWith(l.Url + "/", StringComparison.OrdinalIgnoreCase)).OrderByDescending(l => l.Url.Length).FirstOrDefault();

        ItemData Item => list?.Data.Items.FirstOrDefault(i => (int)i.Values["FSObjType"] == 1 && string.Equals((string)i.Values["FileRef"], ServerRelativeUrl, StringComparison.OrdinalIgnoreCase));
        bool IsListRoot => list != null && string.Equals(list.Data.Url, ServerRelativeUrl, StringComparison.OrdinalIgnoreCase);
        bool IsWebRoot => string.Equals(web.ServerRelativeUrl.TrimEnd('/'), ServerRelativeUrl, StringComparison.OrdinalIgnoreCase);

        public bool Exists => IsWebRoot || IsListRoot || Item != null;
        internal override bool IsNull => !Exists;
        internal override void Validate()
        {
            if (Loaded && !Exists) throw new ServerException("File Not Found.", "System.IO.FileNotFoundException", -2147024894);
        }

        public string ServerRelativeUrl { get; }
        public string Name => ServerRelativeUrl.Substring(ServerRelativeUrl.LastIndexOf('/') + 1);
        public Folder ParentFolder => Find(Ctx, web, ServerRelativeUrl.Substring(0, Math.Max(0, ServerRelativeUrl.LastIndexOf('/'))));
        public ListItem ListItemAllFields => Item == null ? null : new ListItem(Ctx, list, Item);
        public PropertyValues Properties
        {
            get
            {
                if (!web.Data.FolderProperties.TryGetValue(ServerRelativeUrl, out var d))
                    web.Data.FolderProperties[ServerRelativeUrl] = d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                return new PropertyValues(Ctx, d);
            }
        }

        IEnumerable<ItemData> Children() => list == null ? Enumerable.Empty<ItemData>() : list.Data.Items.Where(i => string.Equals((string)i.Values["FileDirRef"], ServerRelativeUrl, StringComparison.OrdinalIgnoreCase));

        public FolderCollection Folders => new FolderCollection(Ctx, this, list == null
            ? (Func<IEnumerable<Folder>>)(() => web.Data.Lists.Where(l => l.Url.Substring(0, l.Url.LastIndexOf('/')) == ServerRelativeUrl).Select(l => new Folder(Ctx, web, new List(Ctx, web, () => l, l.Title), l.Url)))
            : () => Children().Where(i => (int)i.Values["FSObjType"] == 1).Select(i => new Folder(Ctx, web, list, (string)i.Values["FileRef"])));
        public FileCollection Files => new FileCollection(Ctx, this, () => Children().Where(i => (int)i.Values["FSObjType"] == 0).Select(i => new File(Ctx, web, list, () => i)));

        internal Web Web => web;
        internal List List => list;

        /// <summary>
        /// This queues an empty step, so it saves nothing. Properties edits already sit in the
        /// store, whereas in the library they are sent only by Folder.Update and ExecuteQuery.
        /// </summary>
        public void Update() => Ctx.Queue(() => { });

        internal static void Move(ListData list, ItemData item, string newUrl)
        {
            var old = (string)item.Values["FileRef"];
            var dir = newUrl.Substring(0, newUrl.LastIndexOf('/'));
            item.Values["FileDirRef"] = dir;
            item.Values["FileLeafRef"] = newUrl.Substring(dir.Length + 1);
            item.Values["FileRef"] = newUrl;
            foreach (var i in list.Items.Where(i => ((string)i.Values["FileRef"]).StartsWith(old + "/", StringComparison.OrdinalIgnoreCase)))
            {
                i.Values["FileDirRef"] = newUrl + ((string)i.Values["FileDirRef"]).Substring(old.Length);
                i.Values["FileRef"] = newUrl + ((string)i.Values["FileRef"]).Substring(old.Length);
            }
        }

        /// <summary>Creates the folder item (and missing parents) when the store lacks it.</summary>
        internal void Ensure()
        {
            if (Exists || list == null) return;
            var parent = ParentFolder;
            parent.Ensure();
            var item = new ItemData { Id = list.Data.NextId++ };
            item.Values["FSObjType"] = 1;
            item.Values["Title"] = Name;
            item.Values["FileLeafRef"] = Name;
            SiteStore.CompleteItem(list.Data, item, parent.ServerRelativeUrl);
            list.Data.Items.Add(item);
            SiteStore.Log(Ctx.SiteData, "Add", "Item", web.Id, list.Id, item.Id, Guid.Parse((string)item.Values["UniqueId"]));
        }
    }

    public class FolderCollection : ClientObjectCollection<Folder>
    {
        readonly Folder parent;
        internal FolderCollection(ClientContext ctx, Folder parent, Func<IEnumerable<Folder>> source) : base(ctx, source) { this.parent = parent; }
        public Folder Add(string url)
        {
            var full = url.StartsWith("/") ? url.TrimEnd('/') : parent.ServerRelativeUrl + "/" + url.Trim('/');
            var f = new Folder(Ctx, parent.Web, parent.List, full);
            Ctx.Queue(f.Ensure);
            return f;
        }
        public Folder GetByUrl(string url) => Folder.Find(Ctx, parent.Web, url.StartsWith("/") ? url : parent.ServerRelativeUrl + "/" + url);
    }

    /// <summary>
    /// These are subsets of the library enums: CheckOutType lacks Offline, CheckinType lacks
    /// MinorCheckIn and MajorCheckIn, and MoveOperations lacks Overwrite and the other flags.
    /// </summary>
    public enum CheckOutType { Online = 0, None = 2 }
    public enum CheckinType { OverwriteCheckIn = 2 }
    public enum MoveOperations { None = 0 }

    public partial class File : ClientObject
    {
        readonly Web web;
        readonly List list;
        readonly Func<ItemData> find;
        internal File(ClientContext ctx, Web web, List list, Func<ItemData> find) : base(ctx) { this.web = web; this.list = list; this.find = Sticky(list, find); }

        internal static File Find(ClientContext ctx, Web web, string url)
        {
            url = Uri.UnescapeDataString(url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? new Uri(url).AbsolutePath : url);
            if (!url.StartsWith("/")) url = web.ServerRelativeUrl.TrimEnd('/') + "/" + url;
            var l = Folder.ListOf(web, url);
            var list = l == null ? null : new List(ctx, web, () => l, l.Title);
            return new File(ctx, web, list, () => l?.Items.FirstOrDefault(i => (int)i.Values["FSObjType"] == 0 && string.Equals((string)i.Values["FileRef"], url, StringComparison.OrdinalIgnoreCase))) { requestedUrl = url };
        }

        string requestedUrl;
        ItemData Item => find();
        ItemData Data => Item ?? throw new ServerException("File Not Found.", "System.IO.FileNotFoundException", -2147024894);
        public bool Exists => Item != null;
        internal override bool IsNull => !Exists;
        internal override void Validate() { if (Loaded && !Exists) throw new ServerException("File Not Found.", "System.IO.FileNotFoundException", -2147024894); }

        public string ServerRelativeUrl => Item != null ? (string)Item.Values["FileRef"] : requestedUrl;
        public string Name => ServerRelativeUrl.Substring(ServerRelativeUrl.LastIndexOf('/') + 1);
        public Guid UniqueId => Guid.Parse((string)Data.Values["UniqueId"]);
        public long Length => Data.Content == null ? 0 : Convert.FromBase64String(Data.Content).LongLength;
        /// <summary>
        /// This multiplies the version string by 512. So "1.0" gives 512 as in the library, but
        /// "1.5" gives 768 and "0.1" gives 51, where the library's major*512+minor gives 517 and 1.
        /// </summary>
        public int UIVersion => (int)(decimal.Parse((string)Data.Values["_UIVersionString"], System.Globalization.CultureInfo.InvariantCulture) * 512);
        public CheckOutType CheckOutType => Data.CheckedOutTo == null ? CheckOutType.None : CheckOutType.Online;
        public ListItem ListItemAllFields => new ListItem(Ctx, list, find);
        public FileVersionCollection Versions => new FileVersionCollection(Ctx, ListItemAllFields);

        internal byte[] Bytes => Data.Content == null ? new byte[0] : Convert.FromBase64String(Data.Content);

        /// <summary>
        /// Value is usable at once and reads the store on first access; in the library Value is
        /// filled only after ExecuteQuery has run.
        /// </summary>
        public ClientResult<Stream> OpenBinaryStream() => new ClientResult<Stream>(new LazyStream(() => Bytes));

        public void SaveBinary(FileSaveBinaryInformation parameters)
        {
            var bytes = parameters.Content ?? ReadAll(parameters.ContentStream);
            var item = ListItemAllFields;
            Ctx.Queue(() => Data.Content = Convert.ToBase64String(bytes));
            item.Update();
        }

        /// <summary>
        /// This always records the fixed account SHAREPOINT\system, not the calling user as the
        /// library does.
        /// </summary>
        public void CheckOut() => Ctx.Queue(() => Data.CheckedOutTo = "SHAREPOINT\\system");
        /// <summary>
        /// comment and checkInType are ignored and only the checkout is cleared. The library stores
        /// the comment, and the check-in kind decides the new version.
        /// </summary>
        public void CheckIn(string comment, CheckinType checkInType) => Ctx.Queue(() => Data.CheckedOutTo = null);
        public void UndoCheckOut() => Ctx.Queue(() => Data.CheckedOutTo = null);
        public void DeleteObject() => ListItemAllFields.DeleteObject();
        /// <summary>
        /// This deletes outright and returns a new random Guid. The library moves the item to the
        /// recycle bin and returns that entry's Id, so the item can be restored.
        /// </summary>
        public ClientResult<Guid> Recycle() { DeleteObject(); return new ClientResult<Guid>(Guid.NewGuid()); }

        /// <summary>
        /// flags is ignored and nothing stops a move onto an existing file; the library fails then
        /// unless MoveOperations.Overwrite is given.
        /// </summary>
        public void MoveTo(string newUrl, MoveOperations flags)
        {
            Ctx.Queue(() =>
            {
                var item = Data;
                var target = Folder.ListOf(web, newUrl);
                if (target != null && target != list.Data)
                {
                    list.Data.Items.Remove(item);
                    item.Id = target.NextId++;
                    target.Items.Add(item);
                    Folder.Move(target, item, newUrl);
                }
                else Folder.Move(list.Data, item, newUrl);
                SiteStore.Log(Ctx.SiteData, "Rename", "Item", web.Id, (target ?? list.Data).Id, item.Id, UniqueId);
            });
        }

        internal static ItemData Add(ClientContext ctx, Web web, string url, byte[] bytes, bool overwrite, Dictionary<string, JToken> copyFrom = null)
        {
            var list = Folder.ListOf(web, url) ?? throw new ServerException("The folder does not exist: " + url, "System.IO.DirectoryNotFoundException");
            var dir = url.Substring(0, url.LastIndexOf('/'));
            new Folder(ctx, web, new List(ctx, web, () => list, list.Title), dir).Ensure();
            var existing = list.Items.FirstOrDefault(i => string.Equals((string)i.Values["FileRef"], url, StringComparison.OrdinalIgnoreCase));
            if (existing != null && !overwrite)
                throw new ServerException($"A file with the name {url} already exists.", "Microsoft.SharePoint.SPFileUrlExistsException", -2130575257);
            var li = existing != null ? new ListItem(ctx, new List(ctx, web, () => list, list.Title), existing)
                : new ListItem(ctx, new List(ctx, web, () => list, list.Title), new ItemData { Content = Convert.ToBase64String(bytes) }, dir);
            if (existing != null) existing.Content = Convert.ToBase64String(bytes);
            li["FileLeafRef"] = url.Substring(dir.Length + 1);
            if (copyFrom != null)
                foreach (var kv in copyFrom.Where(k => list.Fields.Any(f => !f.ReadOnlyField && !f.Hidden && f.InternalName == k.Key && k.Key != "FileLeafRef")))
                    li[kv.Key] = Values.Read(list, kv.Key, kv.Value);
            var pending = ctx.Pending.Count;
            li.Update();
            // run the queued save at once: we already are inside ExecuteQuery
            var save = ctx.Pending[pending];
            ctx.Pending.RemoveAt(pending);
            save();
            return list.Items.First(i => string.Equals((string)i.Values["FileRef"], url, StringComparison.OrdinalIgnoreCase));
        }

        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl)
        {
            var f = context.Web.GetFileByServerRelativeUrl(serverRelativeUrl);
            if (!f.Exists) throw new System.Net.WebException("The remote server returned an error: (404) Not Found.");
            return new FileInformation(new MemoryStream(f.Bytes));
        }

        internal static byte[] ReadAll(Stream s)
        {
            if (s == null) return new byte[0];
            var ms = new MemoryStream();
            s.CopyTo(ms);
            return ms.ToArray();
        }

        /// <summary>The stream of OpenBinaryStream: its bytes are read when ExecuteQuery has run.</summary>
        class LazyStream : Stream
        {
            readonly Func<byte[]> bytes;
            MemoryStream inner;
            public LazyStream(Func<byte[]> bytes) { this.bytes = bytes; }
            MemoryStream S => inner ?? (inner = new MemoryStream(bytes()));
            public override bool CanRead => true;
            public override bool CanSeek => true;
            public override bool CanWrite => false;
            public override long Length => S.Length;
            public override long Position { get => S.Position; set => S.Position = value; }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => S.Read(buffer, offset, count);
            public override long Seek(long offset, SeekOrigin origin) => S.Seek(offset, origin);
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }

    public class FileInformation : IDisposable
    {
        internal FileInformation(Stream stream) { Stream = stream; }
        public Stream Stream { get; }
        public void Dispose() => Stream.Dispose();
    }

    public class FileSaveBinaryInformation
    {
        public byte[] Content { get; set; }
        public Stream ContentStream { get; set; }
    }

    public class FileCreationInformation
    {
        public string Url { get; set; }
        public byte[] Content { get; set; }
        public Stream ContentStream { get; set; }
        public bool Overwrite { get; set; }
    }

    public class FileCollection : ClientObjectCollection<File>
    {
        readonly Folder folder;
        internal FileCollection(ClientContext ctx, Folder folder, Func<IEnumerable<File>> source) : base(ctx, source) { this.folder = folder; }
        public File Add(FileCreationInformation parameters)
        {
            var url = parameters.Url.StartsWith("/") ? parameters.Url : parameters.Url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? new Uri(parameters.Url).AbsolutePath : folder.ServerRelativeUrl + "/" + parameters.Url;
            var bytes = parameters.Content ?? File.ReadAll(parameters.ContentStream);
            Ctx.Queue(() => File.Add(Ctx, folder.Web, url, bytes, parameters.Overwrite));
            return File.Find(Ctx, folder.Web, url);
        }
        public File GetByUrl(string url) => File.Find(Ctx, folder.Web, url.StartsWith("/") ? url : folder.ServerRelativeUrl + "/" + url);
    }

    public class AttachmentCollection : ClientObjectCollection<Attachment>
    {
        internal AttachmentCollection(ClientContext ctx, ListItem item) : base(ctx, () => item.Data.Attachments.Select(a => new Attachment(ctx, item, a))) { }
    }

    public class Attachment : ClientObject
    {
        readonly ListItem item;
        internal Attachment(ClientContext ctx, ListItem item, string name) : base(ctx) { this.item = item; FileName = name; }
        public string FileName { get; }
        public string ServerRelativeUrl => item.ParentList.Data.Url + "/Attachments/" + item.Id + "/" + FileName;
    }

    public class ResourcePath
    {
        public string DecodedUrl { get; private set; }
        public static ResourcePath FromDecodedUrl(string decodedUrl) => new ResourcePath { DecodedUrl = decodedUrl };
        public override string ToString() => DecodedUrl;
    }
}
