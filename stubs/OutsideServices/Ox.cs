// Stand-in for the Ox REST API as 002's OxRestAPIExecutor calls it, under /ox/api (the appSetting Ox:ApiBaseUrl
// points here):
//   GET  Customer/<customer>/Project/<project>             the project { id, name, services, users, subcontractors }
//   POST Customer/<customer>/Project/<project>             the values sent replace the project's (a list as a whole)
//   POST Customer/<customer>/Project/<project>/Duplicate   { id, services }: a copy under the new id (409 when taken)
// Projects are kept in ox.json, by customer and id ({ "<customer>": { "<project id>": { ... } } }): the projects a flow
// works on are put there first (nothing here creates one from scratch). Every request needs an "ApiKey" header (any
// key). Errors answer { "title" }, as the executor reads them.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    public static class Ox
    {
        public static void Handle(Call call)
        {
            if (!(call.Is("GET", "api", "Customer", "*", "Project", "*") || call.Is("POST", "api", "Customer", "*", "Project", "*")
                || call.Is("POST", "api", "Customer", "*", "Project", "*", "Duplicate"))) { Error(call, 404, "Unsupported path."); return; }
            if (string.IsNullOrEmpty(call.Headers["ApiKey"])) { Error(call, 401, "The ApiKey header is missing."); return; }
            var store = Program.Load("ox");
            var customer = store.Properties().FirstOrDefault(c => string.Equals(c.Name, call.Segments[2], StringComparison.OrdinalIgnoreCase))?.Value as JObject;
            JProperty Find(string id) => customer?.Properties().FirstOrDefault(p => string.Equals(p.Name, id, StringComparison.OrdinalIgnoreCase));
            var project = Find(call.Segments[4])?.Value as JObject;
            if (project == null) { Error(call, 404, $"Project {call.Segments[4]} of customer {call.Segments[2]} not found."); return; }
            var body = call.Json;
            if (call.Method == "GET")
            {
                call.Answer(200, project);
                return;
            }
            if (call.Segments.Length == 6)
            {
                var id = (string)body["id"];
                if (string.IsNullOrEmpty(id)) { Error(call, 400, "The new project's id is missing."); return; }
                if (Find(id) != null) { Error(call, 409, $"Project {id} exists already."); return; }
                project = (JObject)project.DeepClone();
                customer[id] = project;
            }
            project.Merge(body, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Ignore });
            Program.Save("ox", store);
            call.Answer(200, project);
        }

        static void Error(Call call, int status, string title) => call.Answer(status, new JObject { ["title"] = title });
    }
}
