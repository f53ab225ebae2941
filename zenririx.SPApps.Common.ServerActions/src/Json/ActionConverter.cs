/*
 * Reads polymorphic action JSON. The ActionType property selects the enum value, ActionsFactory
 * creates the matching BaseActionData instance, and the serializer fills it from the same JSON
 * object. Writing is switched off through CanWrite.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using System;

namespace zenririx.SPApps.Common.ServerActions.Json
{
    public class ActionConverter : JsonConverter
    {
        public ActionConverter()
        {
        }

        public override bool CanConvert(Type objectType) => typeof(BaseActionData).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);

            var type = EnumUtil.ParseEnum<ActionTypes>(jo["ActionType"].Value<string>());
            var actionsFactory = new ActionsFactory();
            var action = actionsFactory.GetAction(type);
            // A fresh reader over the loaded JObject is needed because JObject.Load has already
            // consumed the original reader.
            using (JsonReader jObjReader = jo.CreateReader())
            {
                serializer.Populate(jObjReader, action);
            }
            return action;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

        /// <summary>
        /// Returning false makes Json.NET serialize actions without this converter, so WriteJson is
        /// not reached during normal serialization.
        /// </summary>
        public override bool CanWrite => false;
    }
}
