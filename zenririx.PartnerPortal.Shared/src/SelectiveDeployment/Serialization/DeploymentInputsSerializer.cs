/*
 * Turns DeploymentInputsShared into compact JSON and back. Both directions build their settings
 * from the same recipe, so they share the option-list converter and the type-name handling.
 */
using Newtonsoft.Json;

namespace zenririx.PartnerPortal.Shared.SelectiveDeployment.Serialization
{
    public class DeploymentInputsSerializer
    {        
        public static string Serialize(DeploymentInputsShared deploymentInputs)
        {
            var settings = BuildJsonSerializerSettings();
            return JsonConvert.SerializeObject(deploymentInputs, settings);
        }

        public static DeploymentInputsShared Deserialize(string json)
        {
            return Deserialize<DeploymentInputsShared>(json);
        }

        /// <summary>
        /// The type constraint lets a class derived from DeploymentInputsShared be read with the
        /// same settings.
        /// </summary>
        public static T Deserialize<T>(string json) where T : DeploymentInputsShared
        {
            var settings = BuildJsonSerializerSettings();
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        private static JsonSerializerSettings BuildJsonSerializerSettings()
        {
            var settings = new JsonSerializerSettings();
            settings.Formatting = Formatting.None;
            // Auto writes a $type name only where an object's runtime type differs from its
            // declared type, so derived values can be read back as their own type.
            settings.TypeNameHandling = TypeNameHandling.Auto;
            // Makes Json.NET write and read SelectiveDeploymentOptions as packed strings instead
            // of as objects.
            settings.Converters = new JsonConverter[] { new SelectiveDeploymentOptionsJsonConverter() };

            return settings;
        }
    }
}
