/*
 * Holds selective-deployment inputs, namely a deployment type and a list of per-item options keyed
 * by UniqueKey, and turns them into JSON and back through DeploymentInputsSerializer. Options is
 * created on first read and has no setter. On deserialization, Json.NET therefore gets the
 * existing list and hands it to the option-list converter, which fills it in place.
 */
using System.Linq;
using zenririx.PartnerPortal.Shared.SelectiveDeployment.Serialization;

namespace zenririx.PartnerPortal.Shared.SelectiveDeployment
{
    public class DeploymentInputsShared
    {
        private SelectiveDeploymentOptions _options;

        public EDeploymentType DeploymentType { get; set; }

        public DeploymentInputsShared()
        {
            // A new instance starts with DeploymentType None until a caller or the deserializer
            // sets it.
            this.DeploymentType = EDeploymentType.None;
        }

        public SelectiveDeploymentOptions Options
        {
            get
            {
                // Lazy creation means Options never returns null, so callers can Add to it
                // straight away.
                if (_options == null)
                {
                    _options = new SelectiveDeploymentOptions();
                }
                return _options;
            }
        }

        public string Serialize()
        {
            return DeploymentInputsSerializer.Serialize(this);
        }

        public static DeploymentInputsShared Deserialize(string json)
        {
            return DeploymentInputsSerializer.Deserialize<DeploymentInputsShared>(json);
        }
    }

    public class SelectiveDeploymentOption
    {
        public string UniqueKey { get; set; }

        public bool Selected { get; set; }

        public bool ForceOverwrite { get; set; }

        public bool Excluded { get; set; }

        public bool NameExcluded { get; set; }

        public string ExcludedBy { get; set; }
    }

    public class SelectiveDeploymentOptions : System.Collections.Generic.List<SelectiveDeploymentOption>
    {
        public SelectiveDeploymentOption GetByUniqueKey(string uniqueKey)
        {
            // Compares keys by exact, case-sensitive equality. With duplicate keys the first match
            // wins, and null is returned when nothing matches.
            return this.FirstOrDefault(option => option.UniqueKey == uniqueKey);
        }
    }
}
