// Stand-in for the client library's MoveCopyUtil (moving and copying files and folders by path), the
// migration enums of copy jobs, List.RenderListDataAsStream, remote event receiver contracts
// (Microsoft.SharePoint.Client.EventReceivers) and the PnP DoesFolderExists/ContentTypeExistsById helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client.StandIn;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public enum MigrationJobState { None = 0, Queued = 2, Processing = 4 }
    public enum MigrationNameConflictBehavior { Fail = 0, Replace = 1, KeepBoth = 2 }

    [Flags]
    public enum RenderListDataOptions { None = 0, ContextInfo = 1, ListData = 2, ListSchema = 4, EnableMediaTAUrls = 4096 }

    public class RenderListDataParameters
    {
        public string ViewXml { get; set; }
        public RenderListDataOptions RenderOptions { get; set; }
        public string FolderServerRelativeUrl { get; set; }
    }

    public class RenderListDataOverrideParameters { }

    public class MoveCopyOptions
    {
        public bool KeepBoth { get; set; }
    }

    public static class MoveCopyUtil
    {
        /// <summary>
        /// The library's MoveCopyUtil can also copy and move across sites and site collections,
        /// while this stub looks only in the context's web and fails with "File Not Found." when
        /// the source is in no list there.
        /// </summary>
        public static void CopyFileByPath(ClientRuntimeContext context, ResourcePath srcPath, ResourcePath destPath, bool overwrite, MoveCopyOptions options) => Transfer(context, srcPath, destPath, overwrite, options, false, false);
        public static void MoveFileByPath(ClientRuntimeContext context, ResourcePath srcPath, ResourcePath destPath, bool overwrite, MoveCopyOptions options) => Transfer(context, srcPath, destPath, overwrite, options, true, false);
        public static void CopyFolderByPath(ClientRuntimeContext context, ResourcePath srcPath, ResourcePath destPath, MoveCopyOptions options) => Transfer(context, srcPath, destPath, false, options, false, true);
        public static void MoveFolderByPath(ClientRuntimeContext context, ResourcePath srcPath, ResourcePath destPath, MoveCopyOptions options) => Transfer(context, srcPath, destPath, false, options, true, true);

        static string Path(ResourcePath p) => p.DecodedUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(new Uri(p.DecodedUrl).AbsolutePath) : p.DecodedUrl;

        /// <summary>Copies (or moves) a document, or a folder with everything under it, within the site collection.</summary>
        static void Transfer(ClientRuntimeContext context, ResourcePath src, ResourcePath dest, bool overwrite, MoveCopyOptions options, bool move, bool folder)
        {
            var ctx = context.Ctx;
            context.Queue(() =>
            {
                var web = ctx.Web;
                string from = Path(src).TrimEnd('/'), to = Path(dest).TrimEnd('/');
                var list = Folder.ListOf(web, from) ?? throw new ServerException("File Not Found.", "System.IO.FileNotFoundException");
                var items = list.Items.Where(i => string.Equals((string)i.Values["FileRef"], from, StringComparison.OrdinalIgnoreCase)
                    || folder && ((string)i.Values["FileRef"]).StartsWith(from + "/", StringComparison.OrdinalIgnoreCase)).OrderBy(i => ((string)i.Values["FileRef"]).Length).ToList();
                if (items.Count == 0) throw new ServerException("File Not Found.", "System.IO.FileNotFoundException");
                if (options?.KeepBoth == true) to = FreeName(web, to);
                foreach (var item in items)
                {
                    var target = to + ((string)item.Values["FileRef"]).Substring(from.Length);
                    if ((int)item.Values["FSObjType"] == 1) { Folder.Find(ctx, web, target).Ensure(); continue; }
                    File.Add(ctx, web, target, item.Content == null ? new byte[0] : Convert.FromBase64String(item.Content), overwrite, item.Values);
                }
                if (move)
                    foreach (var item in items) list.Items.Remove(item);
            });
        }

        static string FreeName(Web web, string url)
        {
            string dir = url.Substring(0, url.LastIndexOf('/')), name = url.Substring(dir.Length + 1);
            string stem = System.IO.Path.GetFileNameWithoutExtension(name), ext = System.IO.Path.GetExtension(name);
            var candidate = url;
            for (int n = 1; File.Find(web.Ctx, web, candidate).Exists || Folder.Find(web.Ctx, web, candidate).Exists; n++) candidate = $"{dir}/{stem}{n}{ext}";
            return candidate;
        }
    }

    public static partial class ListRenderExtensions
    {
        /// <summary>The rows a view query selects, with their values as text (and the list's schema and context when asked).</summary>
        public static ClientResult<Stream> RenderListDataAsStream(this List list, RenderListDataParameters parameters, RenderListDataOverrideParameters overrideParameters)
        {
            var result = new ClientResult<Stream>();
            list.Ctx.Queue(() =>
            {
                var data = list.Data;
                var rows = Caml.Run(list, new CamlQuery { ViewXml = parameters.ViewXml, FolderServerRelativeUrl = parameters.FolderServerRelativeUrl }, out _);
                var json = new JObject();
                if ((parameters.RenderOptions & RenderListDataOptions.ListData) != 0 || parameters.RenderOptions == RenderListDataOptions.None)
                {
                    json["Row"] = new JArray(rows.Select(r => new JObject(r.Values.Select(kv => new JProperty(kv.Key, Values.AsText(Values.Read(data, kv.Key, kv.Value)))))));
                    json["FirstRow"] = rows.Count == 0 ? 0 : 1;
                    json["LastRow"] = rows.Count;
                }
                if ((parameters.RenderOptions & RenderListDataOptions.ListSchema) != 0)
                    json["ListSchema"] = new JObject { ["Field"] = new JArray(data.Fields.Select(f => new JObject { ["Name"] = f.InternalName, ["DisplayName"] = f.Title, ["Type"] = f.Type })) };
                if ((parameters.RenderOptions & RenderListDataOptions.ContextInfo) != 0)
                    json["ListTitle"] = data.Title;
                if ((parameters.RenderOptions & RenderListDataOptions.EnableMediaTAUrls) != 0) AddMediaTransform(json, list, rows);
                result.Value = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None)));
            });
            return result;
        }

        public static bool ContentTypeExistsById(this List list, string contentTypeId, bool searchInSiteHierarchy = false)
            => list.ContentTypes.Any(ct => ct.Id.StringValue.StartsWith(contentTypeId, StringComparison.OrdinalIgnoreCase));

        public static bool DoesFolderExists(this Web web, string serverRelativeFolderUrl) => Folder.Find(web.Ctx, web, serverRelativeFolderUrl).Exists;
    }
}

namespace Microsoft.SharePoint.Client.EventReceivers
{
    // The WCF contract a remote event receiver service implements (SharePoint calls it with SOAP).
    [System.ServiceModel.ServiceContract(Namespace = "http://schemas.microsoft.com/sharepoint/remoteapp/")]
    public interface IRemoteEventService
    {
        [System.ServiceModel.OperationContract]
        SPRemoteEventResult ProcessEvent(SPRemoteEventProperties properties);
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void ProcessOneWayEvent(SPRemoteEventProperties properties);
    }

    /// <summary>
    /// Only item event properties are carried here, while the library's class also has the
    /// EventType and the list, web and app event properties.
    /// </summary>
    public class SPRemoteEventProperties
    {
        public SPRemoteItemEventProperties ItemEventProperties { get; set; }
    }

    public class SPRemoteItemEventProperties
    {
        public Guid ListId { get; set; }
        public string WebUrl { get; set; }
    }

    /// <summary>
    /// This class is empty in this stub, while the library's result carries a Status, an
    /// ErrorMessage and ChangedItemProperties that tell SharePoint whether to cancel the event.
    /// </summary>
    public class SPRemoteEventResult
    {
    }
}
