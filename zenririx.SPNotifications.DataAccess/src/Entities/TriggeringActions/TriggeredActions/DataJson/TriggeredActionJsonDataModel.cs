/*
 * JSON model holding one API key string, read and written with Json.NET while skipping null
 * values. Deserialize turns null or empty text into a new model whose APIKey is null instead of
 * failing. Serializing such a model yields an empty object, because the null key is omitted.
 */
using Newtonsoft.Json;

namespace zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.DataJson
{
    public class TriggeredActionJsonDataModel
    {
        public string APIKey { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, GetJsonSerializerSettings());
        }

        public static TriggeredActionJsonDataModel Deserialize(string json)
        {
            TriggeredActionJsonDataModel model = null;

            if (string.IsNullOrEmpty(json))
            {
                model = new TriggeredActionJsonDataModel();
            }
            else
            {
                model = JsonConvert.DeserializeObject<TriggeredActionJsonDataModel>(json, GetJsonSerializerSettings());
            }

            return model;
        }

        private static JsonSerializerSettings GetJsonSerializerSettings()
        {
            return new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        }
    }
}
