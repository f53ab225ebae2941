// Part of the SharePoint stand-in's store: merges a site file written by another process with this process's
// changes (three-way, against the state this process last knew), so programs sharing the store keep each
// other's changes.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client.StandIn
{
    internal static class StoreMerge
    {
        static readonly string[] Keys = { "Id", "ReceiverId", "Token", "VersionId", "PrincipalId", "InternalName" };

        /// <summary>Parts only one side changed take that side; parts both changed are merged deeper, ours winning on a clash.</summary>
        public static JToken Merge(JToken b, JToken o, JToken t)
        {
            if (JToken.DeepEquals(o, b)) return t?.DeepClone();
            if (JToken.DeepEquals(t, b) || t == null || o == null) return o?.DeepClone();
            if (o is JObject oo && t is JObject to)
            {
                var bo = b as JObject;
                var r = new JObject();
                foreach (var name in to.Properties().Select(p => p.Name).Union(oo.Properties().Select(p => p.Name)).Union(bo?.Properties().Select(p => p.Name) ?? Enumerable.Empty<string>()))
                {
                    var m = Merge(bo?[name], oo[name], to[name]);
                    if (m != null) r[name] = m;
                }
                return r;
            }
            if (o is JArray oa && t is JArray ta)
            {
                var ba = b as JArray ?? new JArray();
                var key = Keys.FirstOrDefault(k => oa.Concat(ta).Concat(ba).OfType<JObject>().Any() && oa.Concat(ta).Concat(ba).All(x => x is JObject xo && xo[k] != null));
                if (key == null)
                {
                    // a set: theirs, plus what ours added, less what ours removed
                    var added = oa.Where(x => !ba.Any(y => JToken.DeepEquals(x, y)));
                    var removed = ba.Where(x => !oa.Any(y => JToken.DeepEquals(x, y))).ToList();
                    return new JArray(ta.Where(x => !removed.Any(y => JToken.DeepEquals(x, y))).Concat(added.Where(x => !ta.Any(y => JToken.DeepEquals(x, y)))).Select(x => x.DeepClone()));
                }
                Dictionary<string, JToken> Map(JArray a) => a.GroupBy(x => x[key].ToString()).ToDictionary(g => g.Key, g => g.First());
                var bm = Map(ba); var om = Map(oa); var tm = Map(ta);
                var r = new JArray();
                foreach (var k in tm.Keys.Concat(om.Keys.Where(k => !tm.ContainsKey(k))))
                {
                    var m = Merge(bm.TryGetValue(k, out var bv) ? bv : null, om.TryGetValue(k, out var ov) ? ov : null, tm.TryGetValue(k, out var tv) ? tv : null);
                    if (m != null) r.Add(m);
                }
                return r;
            }
            if (o.Type == JTokenType.Integer && t.Type == JTokenType.Integer) return Math.Max((long)o, (long)t);
            return o.DeepClone();
        }

        /// <summary>
        /// Gives ours' new change-log entries and new items numbers after theirs', where both sides added some,
        /// so the merge keeps both.
        /// </summary>
        public static JToken Renumber(JToken b, JToken ours, JToken t)
        {
            var o = ours.DeepClone();
            long Max(JToken site) => site["Changes"]?.Max(c => (long?)c["Token"]) ?? 0;
            long baseMax = Max(b), theirMax = Max(t), next = Math.Max(theirMax, Max(o));
            var moved = new Dictionary<(string, long), long>();
            foreach (var web in o["Webs"] ?? new JArray())
                foreach (var list in web["Lists"] ?? new JArray())
                {
                    var id = (string)list["Id"];
                    var baseList = b.SelectTokens("Webs[*].Lists[*]").FirstOrDefault(l => (string)l["Id"] == id);
                    var theirList = t.SelectTokens("Webs[*].Lists[*]").FirstOrDefault(l => (string)l["Id"] == id);
                    if (theirList == null) continue;
                    var baseIds = new HashSet<long>((baseList?["Items"] ?? new JArray()).Select(i => (long)i["Id"]));
                    var theirNew = new HashSet<long>(theirList["Items"].Select(i => (long)i["Id"]).Where(i => !baseIds.Contains(i)));
                    long top = Math.Max(theirList["Items"].Select(i => (long)i["Id"]).DefaultIfEmpty(0).Max(), list["Items"].Select(i => (long)i["Id"]).DefaultIfEmpty(0).Max());
                    foreach (var item in list["Items"].Where(i => theirNew.Contains((long)i["Id"]) && !baseIds.Contains((long)i["Id"])).ToList())
                    {
                        long old = (long)item["Id"], fresh = ++top;
                        moved[(id, old)] = fresh;
                        item["Id"] = fresh;
                        var v = (JObject)item["Values"];
                        v["ID"] = fresh;
                        if ((string)v["FileLeafRef"] == old + "_.000")
                        {
                            v["FileLeafRef"] = fresh + "_.000";
                            v["FileRef"] = v["FileDirRef"] + "/" + v["FileLeafRef"];
                        }
                    }
                    list["NextId"] = Math.Max((long)list["NextId"], top + 1);
                }
            if (theirMax > baseMax)
            {
                foreach (var c in (o["Changes"] ?? new JArray()).Where(c => (long)c["Token"] > baseMax))
                {
                    c["Token"] = ++next;
                    if (moved.TryGetValue(((string)c["ListId"], (long)c["ItemId"]), out var fresh)) c["ItemId"] = fresh;
                }
                o["ChangeCounter"] = next;
            }
            return o;
        }
    }
}
