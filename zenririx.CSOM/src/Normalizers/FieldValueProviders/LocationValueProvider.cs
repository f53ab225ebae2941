using Newtonsoft.Json;
using zenririx.CSOM.Normalizers.FieldValues;

namespace zenririx.CSOM.Normalizers.FieldValueProviders
{
    public class LocationValueProvider
    {
        /// <summary>
        /// Both string or FieldLocationValue are possible if Client Side Rendering is enabled
        /// In such case the value is a JSON object
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static FieldLocationValue Parse(object value)
        {
            // With client-side rendering the value may come as a JSON string rather than a typed
            // object.
            if (value is FieldLocationValue fieldLocationValue)
            {
                return fieldLocationValue;
            }
            else if (value is string innerValue)
            {
                // A malformed JSON string throws here; the string "null" gives null.
                return JsonConvert.DeserializeObject<FieldLocationValue>(innerValue);
            }
            // Any other type, including null, gives null.
            return null;
        }

        public static string ToString(FieldLocationValue value)
        {
            if (value == null) return null;
            return JsonConvert.SerializeObject(value);
        }
    }
}
