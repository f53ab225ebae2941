// Stand-in for the Autodesk Platform Services paths that 002's UploadFileToAutodeskAction calls (OssApiService,
// ModelDerivativeApiService, their base's token), under /autodesk (the appSetting Autodesk:ApiBaseUrl points here):
//   POST authentication/v2/token                          a client-credentials token for any client id and secret
//   GET  oss/v2/buckets/<bucket>/details                  the bucket, 404 when there is none
//   POST oss/v2/buckets                                   { bucketKey, policyKey }: a new bucket (400 bad key, 409 taken)
//   GET  oss/v2/buckets/<bucket>/objects/<object>/signeds3upload?parts=&firstpart=   an upload key and part URLs
//   PUT  s3/<uploadKey>/<part>                            a part's bytes (the signed URL: no token)
//   POST oss/v2/buckets/<bucket>/objects/<object>/signeds3upload   { uploadKey }: the parts joined into the object
//   POST modelderivative/v2/designdata/job                { input: { urn } }: a translation of a stored object
//   GET  modelderivative/v2/designdata/<urn>/manifest     the translation's manifest
// Buckets, objects and jobs are kept in autodesk.json, the objects' bytes in autodesk/<bucket>/, open uploads' parts in
// autodesk/uploads/. A translation completes at once (nothing is translated: the manifest lists the SVF2 derivative).
// The OSS and Model Derivative paths need a bearer token (any token is taken).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    public static class Autodesk
    {
        static string Files(params string[] parts) => Path.Combine(new[] { Program.StoreFolder, "autodesk" }.Concat(parts.Select(WebUtility.UrlEncode)).ToArray());

        public static void Handle(Call call)
        {
            if (call.Is("POST", "authentication", "v2", "token"))
            {
                var form = System.Web.HttpUtility.ParseQueryString(call.Text);
                if (!(call.Headers["Authorization"] ?? "").StartsWith("Basic ") && string.IsNullOrEmpty(form["client_id"])) { Error(call, 401, "The client id and secret are missing."); return; }
                if (form["grant_type"] != "client_credentials") { Error(call, 400, "Unsupported grant_type."); return; }
                call.Answer(200, new JObject { ["access_token"] = Guid.NewGuid().ToString("N"), ["token_type"] = "Bearer", ["expires_in"] = 3599 });
                return;
            }
            if (call.Is("PUT", "s3", "*", "*"))
            {
                if (!Directory.Exists(Files("uploads", call.Segments[1]))) { Error(call, 404, "No such upload."); return; }
                File.WriteAllBytes(Path.Combine(Files("uploads", call.Segments[1]), int.Parse(call.Segments[2]).ToString("D5")), call.Body);
                call.Answer(200, null);
                return;
            }
            if (!(call.Headers["Authorization"] ?? "").StartsWith("Bearer ")) { Error(call, 401, "The bearer token is missing."); return; }
            var store = Program.Load("autodesk");
            var buckets = store.Child("Buckets");
            var bucket = call.Segments.Length > 3 && call.Segments[0] == "oss" ? buckets[call.Segments[3]] as JObject : null;
            if (call.Is("GET", "oss", "v2", "buckets", "*", "details"))
            {
                if (bucket == null) Error(call, 404, "Bucket not found"); else call.Answer(200, Bucket(bucket));
            }
            else if (call.Is("POST", "oss", "v2", "buckets"))
            {
                var key = (string)call.Json["bucketKey"] ?? "";
                if (!Regex.IsMatch(key, "^[-_.a-z0-9]{3,128}$")) { Error(call, 400, "Invalid bucket key: " + key); return; }
                if (buckets[key] != null) { Error(call, 409, "Bucket already exists"); return; }
                // bucketOwner is a fixed text here, whereas Autodesk's service gives the owning
                // application's client id. The policyKey is stored but has no effect: a transient
                // or temporary bucket never expires here, unlike at Autodesk.
                buckets[key] = new JObject { ["bucketKey"] = key, ["bucketOwner"] = "stand-in", ["createdDate"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    ["policyKey"] = (string)call.Json["policyKey"] ?? "transient", ["Objects"] = new JObject() };
                Program.Save("autodesk", store);
                call.Answer(200, Bucket((JObject)buckets[key]));
            }
            else if (call.Is("GET", "oss", "v2", "buckets", "*", "objects", "*", "signeds3upload"))
            {
                if (bucket == null) { Error(call, 404, "Bucket not found"); return; }
                // an upload still open for the object goes on (the action asks again for more parts with no key)
                var uploads = store.Child("Uploads");
                var open = uploads.Properties().FirstOrDefault(u => (string)u.Value["bucketKey"] == call.Segments[3] && (string)u.Value["objectKey"] == call.Segments[5]);
                var uploadKey = open?.Name ?? Guid.NewGuid().ToString("N");
                uploads[uploadKey] = new JObject { ["bucketKey"] = call.Segments[3], ["objectKey"] = call.Segments[5] };
                Directory.CreateDirectory(Files("uploads", uploadKey));
                int parts = int.TryParse(call.Query["parts"], out var p) ? p : 1, first = int.TryParse(call.Query["firstpart"], out var f) ? f : 1;
                Program.Save("autodesk", store);
                call.Answer(200, new JObject { ["uploadKey"] = uploadKey,
                    ["urls"] = new JArray(Enumerable.Range(first, parts).Select(n => $"{call.Root}/autodesk/s3/{uploadKey}/{n}")) });
            }
            else if (call.Is("POST", "oss", "v2", "buckets", "*", "objects", "*", "signeds3upload"))
            {
                var uploadKey = (string)call.Json["uploadKey"] ?? "";
                var upload = store.Child("Uploads")[uploadKey] as JObject;
                if (bucket == null || upload == null || (string)upload["objectKey"] != call.Segments[5]) { Error(call, 404, "No such upload for this object."); return; }
                var parts = Directory.GetFiles(Files("uploads", uploadKey)).OrderBy(n => n).ToList();
                if (parts.Count == 0) { Error(call, 400, "No part was uploaded."); return; }
                var bytes = parts.SelectMany(File.ReadAllBytes).ToArray();
                Directory.CreateDirectory(Files(call.Segments[3]));
                File.WriteAllBytes(Files(call.Segments[3], call.Segments[5]), bytes);
                Directory.Delete(Files("uploads", uploadKey), true);
                store.Child("Uploads").Remove(uploadKey);
                var info = new JObject { ["bucketKey"] = call.Segments[3], ["objectId"] = $"urn:adsk.objects:os.object:{call.Segments[3]}/{call.Segments[5]}",
                    ["objectKey"] = call.Segments[5], ["size"] = bytes.Length, ["contentType"] = "application/octet-stream",
                    ["location"] = $"{call.Root}/autodesk/oss/v2/buckets/{call.Segments[3]}/objects/{WebUtility.UrlEncode(call.Segments[5])}",
                    ["sha1"] = string.Concat(SHA1.Create().ComputeHash(bytes).Select(b => b.ToString("x2"))) };
                bucket.Child("Objects")[call.Segments[5]] = info;
                Program.Save("autodesk", store);
                call.Answer(200, info);
            }
            else if (call.Is("POST", "modelderivative", "v2", "designdata", "job"))
            {
                var urn = (string)call.Json["input"]?["urn"] ?? "";
                string objectId;
                try { objectId = Encoding.UTF8.GetString(Convert.FromBase64String(urn.Replace('-', '+').Replace('_', '/').PadRight((urn.Length + 3) / 4 * 4, '='))); }
                catch (FormatException) { Error(call, 400, "The urn is not base64: " + urn); return; }
                var m = Regex.Match(objectId, "^urn:adsk.objects:os.object:([^/]+)/(.+)$");
                if (!m.Success || buckets[m.Groups[1].Value]?["Objects"]?[m.Groups[2].Value] == null) { Error(call, 400, "No stored object for urn " + urn); return; }
                var formats = call.Json["output"]?["formats"] as JArray ?? new JArray();
                // The stored manifest is much thinner than Autodesk's: there is one derivative per
                // requested format, carrying only name, outputType, status and progress, with none
                // of the children that list the viewables.
                store.Child("Jobs")[urn] = new JObject { ["type"] = "manifest", ["urn"] = urn, ["status"] = "success", ["progress"] = "complete",
                    ["hasThumbnail"] = "false", ["derivatives"] = new JArray(formats.Select(x => new JObject { ["name"] = m.Groups[2].Value,
                        ["outputType"] = x["type"], ["status"] = "success", ["progress"] = "complete" })) };
                Program.Save("autodesk", store);
                call.Answer(200, new JObject { ["result"] = "created", ["urn"] = urn, ["acceptedJobs"] = new JObject { ["output"] = new JObject { ["formats"] = formats } } });
            }
            else if (call.Is("GET", "modelderivative", "v2", "designdata", "*", "manifest"))
            {
                var manifest = store.Child("Jobs")[call.Segments[3]];
                if (manifest == null) Error(call, 404, "No translation of urn " + call.Segments[3]); else call.Answer(200, manifest);
            }
            else Error(call, 404, "Unsupported path.");
        }

        static JObject Bucket(JObject bucket) => new JObject(bucket.Properties().Where(p => p.Name != "Objects"));

        static void Error(Call call, int status, string reason) => call.Answer(status, new JObject { ["reason"] = reason });
    }
}
