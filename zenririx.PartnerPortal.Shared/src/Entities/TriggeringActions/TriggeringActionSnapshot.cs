using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace zenririx.PartnerPortal.Shared.Entities.TriggeringActions
{
    /// <summary>
    /// One stored version of a triggered or scheduled action: its id, solution, kind and the
    /// configuration as it was saved, kept as JSON.
    /// </summary>
    public class TriggeringActionSnapshot
    {
        public string Id { get; set; }

        public Guid SolutionId { get; set; }

        public TriggeringActionKind Type { get; set; }

        public TriggeringActionSnapshotConfiguration Configuration { get; set; } = new TriggeringActionSnapshotConfiguration();

        /// <summary>
        /// True when the other snapshot holds the same configuration, property for property.
        /// </summary>
        public bool HasSameConfiguration(TriggeringActionSnapshot other)
        {
            return other != null && JToken.DeepEquals(JToken.FromObject(Configuration), JToken.FromObject(other.Configuration ?? new TriggeringActionSnapshotConfiguration()));
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static TriggeringActionSnapshot Deserialize(string content)
        {
            return JsonConvert.DeserializeObject<TriggeringActionSnapshot>(content);
        }
    }

    /// <summary>
    /// The saved configuration: the target list url plus every other setting as given.
    /// </summary>
    public class TriggeringActionSnapshotConfiguration
    {
        public string TargetListUrl { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> Settings { get; set; } = new Dictionary<string, JToken>();
    }
}
