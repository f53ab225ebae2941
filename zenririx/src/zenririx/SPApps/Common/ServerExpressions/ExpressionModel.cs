/*
 * Wraps expression code in a small JSON envelope holding a code and a version, and unwraps it
 * again. ConvertCodeFromJson accepts either form: text that deserializes into the envelope yields
 * its code, and anything that fails to deserialize or deserializes to null is returned untouched
 * as raw code.
 */
using System;
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerExpressions
{
    public partial class ExpressionModel
    {
        [JsonProperty(PropertyName ="code")]
        public string Code { get; private set; }
        [JsonProperty(PropertyName ="version")]
        public string Version { get; private set; }

        public ExpressionModel(string expressionCode)
        {
            Code = expressionCode;
            // New envelopes are stamped with version 1.0, and ConvertToJson writes it out next to
            // the code.
            Version = "1.0";
        }

        static ExpressionModel TryDeserialize(string s)
        {
            try
            {
                return JsonConvert.DeserializeObject<ExpressionModel>(s);
            }
            catch(JsonException)
            {
                return null;
            }
        }

        public static string ConvertCodeFromJson(string json)
        {
            var model = TryDeserialize(json);
            if(model == null)
            {
                return json;
            }
            return model.Code;
        }

        public string ConvertToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
