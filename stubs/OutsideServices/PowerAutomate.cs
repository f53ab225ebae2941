// Stand-in for a Power Automate flow's HTTP request trigger, as 002's StartPowerAutomateFlowAction calls it (a POST
// of the step's JSONBody to the step's URL): any path under /powerautomate (e.g. a flow's URL
// http://127.0.0.1:<port>/powerautomate/workflows/<flow>/triggers/manual/paths/invoke) starts a run of that flow.
// The run (its id, the flow's path and query, the body, the time) is kept in powerautomate.json; the answer is 202 with
// the run id in the header x-ms-workflow-run-id and in the body { "runId" }. Nothing of the flow itself runs.
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    public static class PowerAutomate
    {
        public static void Handle(Call call)
        {
            if (call.Method != "POST" || call.Segments.Length == 0)
            {
                call.Answer(404, new JObject { ["error"] = new JObject { ["code"] = "TriggerNotFound", ["message"] = "A flow is started by a POST to its URL." } });
                return;
            }
            JToken body;
            try { body = call.Body.Length == 0 ? null : JToken.Parse(call.Text); }
            catch (JsonReaderException e)
            {
                call.Answer(400, new JObject { ["error"] = new JObject { ["code"] = "InvalidRequestContent", ["message"] = e.Message } });
                return;
            }
            var store = Program.Load("powerautomate");
            var runId = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + Guid.NewGuid().ToString("N").Substring(0, 8);
            store.List("Runs").Add(new JObject { ["runId"] = runId, ["flow"] = call.Request.Url.PathAndQuery,
                ["body"] = body, ["received"] = DateTime.UtcNow });
            Program.Save("powerautomate", store);
            call.AddHeader("x-ms-workflow-run-id", runId);
            call.Answer(202, new JObject { ["runId"] = runId });
        }
    }
}
