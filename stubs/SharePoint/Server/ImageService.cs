// Stand-in for the tenant's image service that 002's ResizeImageAction calls on the tenant's host:
// GET /api/images/resize?itemUrl=<server-relative file URL>&width=<px|none>&height=<px|none>
// reads the image file from the store, scales it with System.Drawing (a size given as "none" or left out keeps
// the aspect ratio from the other one; both left out keep the size) and answers the image bytes in the file's
// format (PNG, JPEG, GIF or BMP) with its content type. Errors answer {"Error":{"ErrorMessage":…},"Result":null}
// (the service's response the action reads), 404 for a missing file, 400 for a file that is not an image.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;

namespace SharePointStandIn.Server
{
    public static partial class Program
    {
        /// <summary>Answers the image service's path; false when the request is not for it.</summary>
        static bool ImagesHandle(HttpListenerContext context, string method, HttpListenerRequest request)
        {
            if (method != "GET" || !string.Equals(request.Url.AbsolutePath.TrimEnd('/'), "/api/images/resize", StringComparison.OrdinalIgnoreCase)) return false;
            var itemUrl = request.QueryString["itemUrl"];
            byte[] bytes;
            try
            {
                using (var ctx = new ClientContext(request.Url.GetLeftPart(UriPartial.Authority) + itemUrl))
                {
                    var stream = ctx.Web.GetFileByServerRelativeUrl(itemUrl).OpenBinaryStream();
                    ctx.ExecuteQuery();
                    bytes = ReadAll(stream.Value);
                }
            }
            catch (Exception e) { ServiceError(context, 404, $"The file '{itemUrl}' could not be read: {e.Message}"); return true; }

            Image source;
            try { source = Image.FromStream(new MemoryStream(bytes)); }
            catch (Exception) { ServiceError(context, 400, $"The file '{itemUrl}' is not an image."); return true; }
            using (source)
            {
                int? width = Size(request.QueryString["width"]), height = Size(request.QueryString["height"]);
                int w = width ?? (height.HasValue ? (int)Math.Round(source.Width * (double)height.Value / source.Height) : source.Width);
                int h = height ?? (width.HasValue ? (int)Math.Round(source.Height * (double)width.Value / source.Width) : source.Height);
                if (w <= 0 || h <= 0) { ServiceError(context, 400, $"Invalid size {w}x{h}."); return true; }
                var format = new[] { ImageFormat.Jpeg, ImageFormat.Gif, ImageFormat.Bmp }.FirstOrDefault(f => f.Guid == source.RawFormat.Guid) ?? ImageFormat.Png;
                using (var resized = new Bitmap(w, h))
                using (var output = new MemoryStream())
                {
                    using (var g = Graphics.FromImage(resized))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(source, 0, 0, w, h);
                    }
                    resized.Save(output, format);
                    context.Response.ContentType = format.Guid == ImageFormat.Jpeg.Guid ? "image/jpeg" : format.Guid == ImageFormat.Gif.Guid ? "image/gif"
                        : format.Guid == ImageFormat.Bmp.Guid ? "image/bmp" : "image/png";
                    var data = output.ToArray();
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
            }
            return true;
        }

        static int? Size(string value) => int.TryParse(value, out var n) ? n : (int?)null;

        static byte[] ReadAll(Stream stream)
        {
            using (var copy = new MemoryStream()) { stream.CopyTo(copy); return copy.ToArray(); }
        }

        static void ServiceError(HttpListenerContext context, int status, string message)
        {
            context.Response.StatusCode = status;
            Json(context, new JObject { ["Error"] = new JObject { ["ErrorMessage"] = message }, ["Result"] = null });
        }
    }
}
