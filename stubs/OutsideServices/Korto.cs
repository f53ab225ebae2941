// Stand-in for a Korto tenant's API as 002's Korto actions call it (KortoSettings, KortoHttpClient), under
// /korto/<tenant> (a flow's KortoTenantUrl: http://127.0.0.1:<port>/korto/<any tenant name>):
//   POST   api/records?filename=&externalRecordId=&fileUrl=&createdAt=&actor=&createdBy=   (multipart "file") a record;
//          a record of the same externalId gets the file as its next version
//   GET    api/records?RecordId=[&ExternalRecordId=]     the record
//   DELETE api/records?RecordId=[&ExternalRecordId=]     deletes it
//   POST   api/tags?TagName=&TagSource=&TagValueType=    a tag definition (an existing name gives the existing one);
//          value types Text, Number, Date, Boolean (1-4)
//   GET    api/tags?TagName=[&TagId=]                    { totalItems, data } of the definitions matching
//   POST   api/records/tagvalue?RecordId=&TagName=&TagValue=[&ExternalRecordId=]   sets the record's value of the tag;
//          answers [record]
// Each tenant's records and tags are kept in korto.json, the records' files in korto/<tenant>/. Every request needs
// "Authorization: ApiKey <key>" (any key). Errors answer { "message" }.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>
    /// Each request loads the whole korto store, picks the tenant by the first path segment and
    /// answers from that tenant's Records and Tags lists. After any change it writes the whole
    /// store back. Record and tag ids come from per-tenant counters that only grow, so a deleted
    /// record's id is never given out again.
    /// </summary>
    public static class Korto
    {
        static readonly string[] ValueTypes = { "Text", "Number", "Date", "Boolean" };

        public static void Handle(Call call)
        {
            if (call.Segments.Length < 3 || call.Segments[1] != "api") { Error(call, 404, "Unsupported path."); return; }
            if (!(call.Headers["Authorization"] ?? "").StartsWith("ApiKey ")) { Error(call, 401, "The API key is missing."); return; }
            var store = Program.Load("korto");
            var tenant = store.Child(call.Segments[0]);
            var records = tenant.List("Records");
            var tags = tenant.List("Tags");
            var path = string.Join("/", call.Segments.Skip(2)).ToLowerInvariant();
            string Q(string name) => call.Query.AllKeys.Where(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)).Select(k => call.Query[k]).FirstOrDefault();
            JObject Record() => records.Cast<JObject>().FirstOrDefault(r => (string)r["id"] == Q("RecordId")
                && (string.IsNullOrEmpty(Q("ExternalRecordId")) || (string)r["externalId"] == Q("ExternalRecordId")));
            int NextId(string kind) { var id = (int?)tenant["Next" + kind + "Id"] ?? 1; tenant["Next" + kind + "Id"] = id + 1; return id; }

            if (path == "records" && call.Method == "POST")
            {
                var content = new ByteArrayContent(call.Body);
                content.Headers.TryAddWithoutValidation("Content-Type", call.Headers["Content-Type"]);
                var file = content.ReadAsMultipartAsync().Result.Contents.FirstOrDefault(c => c.Headers.ContentDisposition?.Name?.Trim('"') == "file");
                if (file == null || string.IsNullOrEmpty(Q("filename")) || string.IsNullOrEmpty(Q("externalRecordId"))) { Error(call, 400, "A file, filename and externalRecordId are required."); return; }
                var record = records.Cast<JObject>().FirstOrDefault(r => (string)r["externalId"] == Q("externalRecordId"));
                if (record == null)
                {
                    record = new JObject { ["id"] = NextId("Record"), ["version"] = 0.0, ["downloadsCount"] = 0, ["editCount"] = -1, ["tags"] = new JArray() };
                    records.Add(record);
                }
                record["name"] = Q("filename");
                record["version"] = (double)record["version"] + 1;
                record["editCount"] = (int)record["editCount"] + 1;
                record["externalId"] = Q("externalRecordId");
                record["fileUrl"] = Q("fileUrl");
                record["actor"] = Q("actor");
                record["createdBy"] = Q("createdBy");
                record["createdAt"] = DateTime.TryParse(Q("createdAt"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var at) ? at : DateTime.UtcNow;
                var folder = Path.Combine(Program.StoreFolder, "korto", WebUtility.UrlEncode(call.Segments[0]));
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, record["id"] + "-" + WebUtility.UrlEncode(Q("filename"))), file.ReadAsByteArrayAsync().Result);
                Program.Save("korto", store);
                call.Answer(200, record);
            }
            else if (path == "records" && (call.Method == "GET" || call.Method == "DELETE"))
            {
                var record = Record();
                if (record == null) { Error(call, 404, "Record not found."); return; }
                if (call.Method == "GET") { call.Answer(200, record); return; }
                record.Remove();
                var file = Path.Combine(Program.StoreFolder, "korto", WebUtility.UrlEncode(call.Segments[0]), record["id"] + "-" + WebUtility.UrlEncode((string)record["name"]));
                if (File.Exists(file)) File.Delete(file);
                Program.Save("korto", store);
                call.Answer(200, new JObject());
            }
            else if (path == "tags" && call.Method == "POST")
            {
                var type = Array.FindIndex(ValueTypes, t => string.Equals(t, Q("TagValueType"), StringComparison.OrdinalIgnoreCase)) + 1;
                if (string.IsNullOrEmpty(Q("TagName")) || type == 0) { Error(call, 400, "TagName and a TagValueType of " + string.Join(", ", ValueTypes) + " are required."); return; }
                var tag = tags.Cast<JObject>().FirstOrDefault(t => (string)t["name"] == Q("TagName"));
                if (tag == null)
                {
                    tag = new JObject { ["id"] = NextId("Tag"), ["name"] = Q("TagName"), ["type"] = 1, ["valueType"] = type, ["source"] = Q("TagSource"), ["createdAt"] = DateTime.UtcNow };
                    tags.Add(tag);
                    Program.Save("korto", store);
                }
                call.Answer(200, tag);
            }
            else if (path == "tags" && call.Method == "GET")
            {
                var found = tags.Cast<JObject>().Where(t => (Q("TagName") == null || (string)t["name"] == Q("TagName")) && (Q("TagId") == null || (string)t["id"] == Q("TagId"))).ToList();
                call.Answer(200, new JObject { ["totalItems"] = found.Count, ["data"] = new JArray(found) });
            }
            else if (path == "records/tagvalue" && call.Method == "POST")
            {
                var record = Record();
                var tag = tags.Cast<JObject>().FirstOrDefault(t => (string)t["name"] == Q("TagName"));
                if (record == null || tag == null) { Error(call, 404, record == null ? "Record not found." : "Tag not found: " + Q("TagName")); return; }
                var values = (JArray)record["tags"];
                values.Where(v => (int)v["tagId"] == (int)tag["id"]).ToList().ForEach(v => v.Remove());
                values.Add(new JObject { ["tagId"] = tag["id"], ["name"] = tag["name"], ["type"] = tag["type"], ["valueType"] = tag["valueType"], ["stringValue"] = Q("TagValue") });
                Program.Save("korto", store);
                call.Answer(200, new JArray(record));
            }
            else Error(call, 404, "Unsupported path.");
        }

        static void Error(Call call, int status, string message) => call.Answer(status, new JObject { ["message"] = message });
    }
}
