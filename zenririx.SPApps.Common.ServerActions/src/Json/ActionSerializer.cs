/*
 * Turns JSON text into action objects. Each call builds fresh settings holding an ActionConverter,
 * so the single object or every list element of type BaseActionData is created as the concrete
 * type named by its ActionType.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Json
{
    /// <summary>
    /// Contains methods for serializing\deserializing <see cref="BaseActionData"/> objects.
    /// </summary>
    public class ActionSerializer
    {
        public static BaseActionData Deserialize(string actionJsonData)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.Converters.Add(new ActionConverter());
            return JsonConvert.DeserializeObject<BaseActionData>(actionJsonData, settings);
        }
        public static List<BaseActionData> DeserializeActionsList(string actionsData)
        {
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new ActionConverter());
            return JsonConvert.DeserializeObject<List<BaseActionData>>(actionsData, settings);
        }
    }
}
