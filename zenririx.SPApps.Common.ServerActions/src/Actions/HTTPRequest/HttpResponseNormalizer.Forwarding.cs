/*
 * Two private overloads pass a JProperty's value, or a bare token, on to the
 * GetNormalizedValue(JToken) overload, so every caller shares one normalization path.
 */
using Newtonsoft.Json.Linq;
using System;

namespace zenririx.SPApps.Common.ServerActions.Actions.HTTPRequest
{
    public partial class HttpResponseNormalizer
    {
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
