/*
 * Json.NET converter that lets JSON be read into BaseActionData when the concrete action type is
 * only known from the data. It reads the whole object, picks an action instance from its
 * "actionType" value, and then fills that instance from the same JSON. It only reads; writing
 * falls back to default serialization.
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
        public ActionConverter() { }

        public override bool CanConvert(Type objectType)
        {
            return typeof(BaseActionData).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);
            // The "actionType" string is parsed by EnumUtil.ParseEnum into ActionTypes, which
            // selects the concrete class.
            var actionType = EnumUtil.ParseEnum<ActionTypes>(jObject["actionType"].Value<string>());

            var factory = new ActionsFactory();
            // The factory creates an empty instance of the concrete type, and Populate then fills
            // it from a new reader over the loaded object; the concrete type's members decide
            // which JSON fields are read.
            var action = factory.GetAction(actionType);

            using (var jReader = jObject.CreateReader())
            {
                serializer.Populate(jReader, action);
            }

            return action;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// With CanWrite false, Json.NET does not call WriteJson and serializes actions the default
        /// way.
        /// </summary>
        public override bool CanWrite => false;
    }
}
