/*
 * Converts a response held as a Json.NET object or array into another form through NormalizeToken,
 * and leaves any other response unchanged. HeaderModel is a plain name and value pair for request
 * headers.
 */
using Newtonsoft.Json.Linq;

namespace zenririx.SPApps.Common.ServerActions.Actions.HTTPRequest;

public partial class HttpResponseNormalizer
{
    public HttpResponseNormalizer(object response)
    {
        Response = response;
    }

    public object Response { get; set; }
    public void Normalize()
    {
        if (Response is not null)
        {
            var type = Response.GetType();
            // The type check is exact: only JObject and JArray are rewritten, while null, strings,
            // JValue and all other types stay as they are.
            if (type == typeof(JObject) || type == typeof(JArray))
            {
                var normalized = NormalizeToken((JToken)Response);
                Response = normalized;
            }
        }
    }

    private object NormalizeToken(JProperty prop)
    {
        return NormalizeToken(prop.Value);
    }

    private object NormalizeValue(JToken value)
    {
        return NormalizeToken(value);
    }
}

public class HeaderModel
{
    private string key;
    private string value;

    public HeaderModel() { }

    public string Key
    {
        get => key;
        set => key = value;
    }

    public string Value
    {
        get => this.value;
        set => this.value = value;
    }
}
