// Stand-in for the SharePoint REST paths of 002's folder and file actions:
// - POST …/_api/v2.1/drive/root:<folder path>:/tags/invite (the folder colour action): the tag
//   "shared-color-<n>" of the body ({"value": {"name": …}} or {"value": [{"name": …}]}) sets the folder's colour,
//   kept as <n> in the folder item's "_ColorTag" value. The path is server-relative, or relative to the web.
// - copy jobs (002's CopyJobManager): POST …/_api/site/CreateCopyJobs or …/_api/o365machine/migration/jobs
//   ({"exportObjectUris": [...], "destinationUri": <folder>, "options": {"IsMoveMode", "NameConflictBehavior"}})
//   copies (or moves) each file or folder, with what is under it, into the destination folder of the store at
//   once (through the client stand-in's MoveCopyUtil) and answers one job per source
//   ({"value": [{"JobId", "JobQueueUri", "EncryptionKey", "SourceListItemUniqueIds"}]}). Progress, POST
//   …/_api/site/GetCopyJobProgress or …/_api/o365machine/migration/v2/jobs ({"copyJobInfo": {"JobId"}}),
//   answers {"JobState": 0 (None: done), "Logs": [...]}: the job's log entries, JSON strings: the start of the
//   pre-inventory, then "Finished processing copy job" with the target (TargetObjectUniqueId,
//   TargetObjectSiteRelativeUrl, ...; __type PerformSuccessMessage), or a failure ("<InvalidData: ...>" as its
//   Message; __type PerformFailureMessage), then an ObjectEndMessage with the outcome (Succeeded or
//   UnrecoverableFailed). Jobs live in memory.
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.SharePoint.Client.StandIn;
using Newtonsoft.Json.Linq;

namespace SharePointStandIn.Server
{
    public static partial class Program
    {
        /// <summary>Answers the paths above; false when the path is not one of them.</summary>
        static bool FilesHandle(HttpListenerContext context, string method, string path, string body, SiteData site, WebData web)
        {
            if (CopyJobs(context, method, path, body, site, web)) return true;
            var tag = Regex.Match(Uri.UnescapeDataString(path), @"^/_api/v2\.1/drive/root:(?<folder>.*):/tags/invite$", RegexOptions.IgnoreCase);
            if (!tag.Success || method != "POST") return false;

            var folder = tag.Groups["folder"].Value.TrimEnd('/');
            var candidates = new[] { folder, web.ServerRelativeUrl.TrimEnd('/') + "/" + folder.TrimStart('/') };
            var item = web.Lists.SelectMany(l => l.Items)
                .FirstOrDefault(i => (int)i.Values["FSObjType"] == 1 && candidates.Any(c => string.Equals((string)i.Values["FileRef"], c, StringComparison.OrdinalIgnoreCase)));
            if (item == null) { Error(context, 404, $"The folder '{folder}' does not exist."); return true; }

            var value = JObject.Parse(body)["value"];
            var name = (string)(value is JArray array ? array.FirstOrDefault()?["name"] : value?["name"]);
            var color = Regex.Match(name ?? "", @"^shared-color-(?<n>\d+)$");
            if (!color.Success) { Error(context, 400, $"Invalid tag '{name}'."); return true; }
            item.Values["_ColorTag"] = int.Parse(color.Groups["n"].Value);
            SiteStore.Save(site);
            Json(context, new JObject { ["value"] = new JArray(new JObject { ["name"] = name }) });
            return true;
        }
    
        static readonly System.Collections.Generic.Dictionary<Guid, JArray> jobLogs = new System.Collections.Generic.Dictionary<Guid, JArray>();

        static bool CopyJobs(HttpListenerContext context, string method, string path, string body, SiteData site, WebData web)
        {
            if (method != "POST") return false;
            if (Regex.IsMatch(path, @"^/_api/(site/CreateCopyJobs|o365machine/migration/jobs)$", RegexOptions.IgnoreCase))
            {
                var request = JObject.Parse(body);
                var options = request["options"] as JObject ?? new JObject();
                var move = (bool?)options["IsMoveMode"] ?? false;
                var conflict = (int?)options["NameConflictBehavior"] ?? 0;   // Fail, Replace, KeepBoth
                var destination = Uri.UnescapeDataString(new Uri((string)request["destinationUri"]).AbsolutePath).TrimEnd('/');
                var jobs = new JArray();
                foreach (var source in request["exportObjectUris"].Values<string>())
                {
                    var jobId = Guid.NewGuid();
                    var logs = new JArray();
                    var from = Uri.UnescapeDataString(new Uri(source).AbsolutePath).TrimEnd('/');
                    var sourceItem = web.Lists.SelectMany(l => l.Items).FirstOrDefault(i => string.Equals((string)i.Values["FileRef"], from, StringComparison.OrdinalIgnoreCase));
                    JObject Log(string @event, string message) => new JObject { ["Event"] = @event, ["JobId"] = jobId.ToString(), ["Time"] = DateTime.UtcNow.ToString("o"), ["SourceObjectFullUrl"] = source, ["Message"] = message };
                    logs.Add(Log("JobLogInfo", "Started processing pre-inventory: " + source).ToString(Newtonsoft.Json.Formatting.None));
                    try
                    {
                        if (sourceItem == null) throw new Microsoft.SharePoint.Client.ServerException("File Not Found.", "System.IO.FileNotFoundException");
                        var to = destination + "/" + from.Substring(from.LastIndexOf('/') + 1);
                        var folder = (int)sourceItem.Values["FSObjType"] == 1;
                        var moveOptions = new Microsoft.SharePoint.Client.MoveCopyOptions { KeepBoth = conflict == 2 };
                        using (var ctx = new Microsoft.SharePoint.Client.ClientContext(site.Url))
                        {
                            var src = Microsoft.SharePoint.Client.ResourcePath.FromDecodedUrl(from);
                            var dest = Microsoft.SharePoint.Client.ResourcePath.FromDecodedUrl(to);
                            if (folder && move) Microsoft.SharePoint.Client.MoveCopyUtil.MoveFolderByPath(ctx, src, dest, moveOptions);
                            else if (folder) Microsoft.SharePoint.Client.MoveCopyUtil.CopyFolderByPath(ctx, src, dest, moveOptions);
                            else if (move) Microsoft.SharePoint.Client.MoveCopyUtil.MoveFileByPath(ctx, src, dest, conflict == 1, moveOptions);
                            else Microsoft.SharePoint.Client.MoveCopyUtil.CopyFileByPath(ctx, src, dest, conflict == 1, moveOptions);
                            ctx.ExecuteQuery();
                        }
                        // the new object: the newest item under the destination whose name starts like the source's
                        var stem = System.IO.Path.GetFileNameWithoutExtension(to.Substring(destination.Length + 1));
                        var copied = SiteStore.Open(site.Url).Webs.SelectMany(w => w.Lists.Select(l => new { w, l })).SelectMany(x => x.l.Items.Select(i => new { x.w, x.l, i }))
                            .Where(x => string.Equals((string)x.i.Values["FileDirRef"], destination, StringComparison.OrdinalIgnoreCase)
                                && ((string)x.i.Values["FileLeafRef"]).StartsWith(stem, StringComparison.OrdinalIgnoreCase))
                            .OrderByDescending(x => x.i.Id).First();
                        var done = Log("JobFinishedObjectInfo", "Finished processing copy job");
                        done["__type"] = "PerformSuccessMessage:#ObjectInfra.Interface";
                        done["TargetServerUrl"] = new Uri(site.Url).GetLeftPart(UriPartial.Authority);
                        done["TargetSiteId"] = site.Id.ToString();
                        done["TargetWebId"] = copied.w.Id.ToString();
                        done["TargetListId"] = copied.l.Id.ToString();
                        done["TargetObjectUniqueId"] = (string)copied.i.Values["UniqueId"];
                        done["TargetObjectSiteRelativeUrl"] = ((string)copied.i.Values["FileRef"]).Substring(new Uri(site.Url).AbsolutePath.TrimEnd('/').Length + 1);
                        done["CorrelationId"] = Guid.NewGuid().ToString();
                        logs.Add(done.ToString(Newtonsoft.Json.Formatting.None));
                        logs.Add(new JObject { ["__type"] = "ObjectEndMessage:#ObjectInfra.Interface", ["outcome"] = "Succeeded" }.ToString(Newtonsoft.Json.Formatting.None));
                    }
                    catch (Exception e)
                    {
                        var error = Log("JobError", "<InvalidData: " + e.Message + ">");
                        error["__type"] = "PerformFailureMessage:#ObjectInfra.Interface";
                        logs.Add(error.ToString(Newtonsoft.Json.Formatting.None));
                        logs.Add(new JObject { ["__type"] = "ObjectEndMessage:#ObjectInfra.Interface", ["outcome"] = "UnrecoverableFailed" }.ToString(Newtonsoft.Json.Formatting.None));
                    }
                    lock (jobLogs) jobLogs[jobId] = logs;
                    jobs.Add(new JObject
                    {
                        ["EncryptionKey"] = Convert.ToBase64String(Guid.NewGuid().ToByteArray()),
                        ["JobId"] = jobId,
                        ["JobQueueUri"] = site.Url + "/_api/o365machine/migration/queues/" + jobId,
                        ["SourceListItemUniqueIds"] = new JArray(sourceItem == null ? new string[0] : new[] { (string)sourceItem.Values["UniqueId"] })
                    });
                }
                Json(context, new JObject { ["value"] = jobs });
                return true;
            }
            if (Regex.IsMatch(path, @"^/_api/(site/GetCopyJobProgress|o365machine/migration/v2/jobs)$", RegexOptions.IgnoreCase))
            {
                var jobId = (Guid)JObject.Parse(body)["copyJobInfo"]["JobId"];
                JArray logs;
                lock (jobLogs) jobLogs.TryGetValue(jobId, out logs);
                if (logs == null) { Error(context, 404, $"The copy job '{jobId}' does not exist."); return true; }
                Json(context, new JObject { ["JobState"] = 0, ["Logs"] = logs });
                return true;
            }
            return false;
        }
    }
}
