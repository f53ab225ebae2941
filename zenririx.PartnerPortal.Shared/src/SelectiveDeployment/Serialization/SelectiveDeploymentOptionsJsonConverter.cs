/*
 * Lets Json.NET write a SelectiveDeploymentOptions list as a JSON array of packed strings and read
 * such an array back. Each element goes through SelectiveDeploymentOptionSerializer. Reading
 * appends to the list that Json.NET passes as existingValue and does not create a new list.
 */
using Newtonsoft.Json;
using System;

namespace zenririx.PartnerPortal.Shared.SelectiveDeployment.Serialization
{
    public class SelectiveDeploymentOptionsJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Also accepts types derived from SelectiveDeploymentOptions.
            return typeof(SelectiveDeploymentOptions).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var contentListJsonObject = (SelectiveDeploymentOptions)existingValue;

            // When the current token is not an array start, for example a JSON null, the list is
            // returned unchanged.
            if (reader.TokenType == JsonToken.StartArray)
            {
                while (reader.Read())
                {
                    // Non-string elements in the array are skipped. String elements are appended
                    // after any entries the list already holds.
                    if (reader.ValueType == typeof(string))
                    {
                        contentListJsonObject.Add(SelectiveDeploymentOptionSerializer.Deserialize((string)reader.Value));
                    }
                    else if (reader.TokenType == JsonToken.EndArray)
                    {
                        // Stopping on the array's end token leaves the reader there, so Json.NET
                        // continues with the next property.
                        break;
                    }
                }
            }

            return contentListJsonObject;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var data = (SelectiveDeploymentOptions)value;

            writer.WriteStartArray();
            foreach (var content in data)
            {
                var values = SelectiveDeploymentOptionSerializer.Serialize(content);
                writer.WriteValue(values);
            }
            writer.WriteEndArray();
        }
    }
}
