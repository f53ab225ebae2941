// Stand-in for what RenderListDataAsStream adds when asked for media transform URLs (RenderListDataOptions.
// EnableMediaTAUrls), for 002's OfficeToPdfConverter: the first file row of the
// view gives "d.PageSnippet.document" = { Name (FileLeafRef), documentConvertUrl, document: { FileExtension
// (without the dot), requiredFile: { fileUrl } } }. documentConvertUrl is the converter's URL from the appSetting
// "SharePointStandIn.MediaTransformUrl" followed by "?inputFormat=<extension>&file=" and the template
// "{.documentConvertUrlFile.Transform('url', 'fileUrl')}", which the caller fills with requiredFile's fileUrl: the
// file's absolute URL, escaped for a query. Without the setting, or without a file row, nothing is added. The
// conversion is the stand-in server's /transform/pdf (Server/MediaTransform.cs).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client.StandIn;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public static partial class ListRenderExtensions
    {
        static void AddMediaTransform(JObject json, List list, List<ItemData> rows)
        {
            var converter = ConfigurationManager.AppSettings["SharePointStandIn.MediaTransformUrl"];
            var file = rows.FirstOrDefault(r => r.Values.TryGetValue("FSObjType", out var t) && (int)t == 0);
            if (string.IsNullOrEmpty(converter) || file == null) return;
            string name = (string)file.Values["FileLeafRef"], extension = Path.GetExtension(name).TrimStart('.');
            var fileUrl = new Uri(list.Ctx.Url).GetLeftPart(UriPartial.Authority) + (string)file.Values["FileRef"];
            json["d"] = new JObject
            {
                ["PageSnippet"] = new JObject
                {
                    ["document"] = new JObject
                    {
                        ["Name"] = name,
                        ["documentConvertUrl"] = converter + "?inputFormat=" + Uri.EscapeDataString(extension) + "&file={.documentConvertUrlFile.Transform('url', 'fileUrl')}",
                        ["document"] = new JObject { ["FileExtension"] = extension, ["requiredFile"] = new JObject { ["fileUrl"] = Uri.EscapeDataString(fileUrl) } }
                    }
                }
            };
        }
    }
}
