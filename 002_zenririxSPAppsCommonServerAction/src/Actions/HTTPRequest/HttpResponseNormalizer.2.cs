using Newtonsoft.Json.Linq;
using System;

namespace zenririx.SPApps.Common.ServerActions.Actions.HTTPRequest
{
    public partial class HttpResponseNormalizer
    {
        public HttpResponseNormalizer(object response)
        {
            Response = response;
        }

        public object Response { get; set; }

        /// <summary>
        /// Only a JObject or JArray root is rewritten; any other response object, and null, is left
        /// as it is.
        /// </summary>
        public void Normalize()
        {
            if (Response != null)
            {
                Type type = Response.GetType();

                if (type == typeof(JObject) || type == typeof(JArray))
                {
                    object result = GetNormalizedValue((JToken)Response);

                    Response = result;
                }
            }
        }

        /// <summary>
        /// A property normalizes to whatever its value normalizes to, so the property name is
        /// dropped here.
        /// </summary>
        private object GetNormalizedValue(JProperty prop)
        {
            return GetNormalizedValue(prop.Value);
        }

        private object NormalizeToken(JToken obj)
        {
            return GetNormalizedValue(obj);
        }
    }
}
