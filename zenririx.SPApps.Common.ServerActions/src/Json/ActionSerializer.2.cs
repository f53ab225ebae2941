/*
 * Static entry points that turn JSON into one action or a list of actions, using ActionConverter
 * to pick each element's concrete type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using zenririx.SPApps.Common.ServerActions.Actions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Json
{
    public class ActionSerializer
    {
        public ActionSerializer() { }

        public static BaseActionData Deserialize(string actionJsonData)
        {
            var settings = new JsonSerializerSettings();

            settings.Converters.Add(new ActionConverter());
            return JsonConvert.DeserializeObject<BaseActionData>(actionJsonData, settings);
        }

        public static List<BaseActionData> DeserializeActionsList(string actionsData)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.None
            };

            settings.Converters.Add(new ActionConverter());

            var list = JsonConvert.DeserializeObject<List<BaseActionData>>(actionsData, settings);

            return list;
        }
    }
}
