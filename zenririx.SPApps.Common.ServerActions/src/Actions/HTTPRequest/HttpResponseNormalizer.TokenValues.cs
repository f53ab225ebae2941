using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerActions.Actions.HTTPRequest
{
    // Written from its callers (NormalizeToken, GetNormalizedValue(JProperty)): turns a JSON reply into
    // plain values the expressions read: an object becomes a dictionary of its properties, an array a list,
    // a value its .NET value.
    public partial class HttpResponseNormalizer
    {
        private object GetNormalizedValue(JToken token)
        {
            if (token == null)
                return null;
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => GetNormalizedValue(p));
                case JTokenType.Array:
                    return ((JArray)token).Select(t => NormalizeValue(t)).ToList();
                case JTokenType.Property:
                    return GetNormalizedValue((JProperty)token);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
