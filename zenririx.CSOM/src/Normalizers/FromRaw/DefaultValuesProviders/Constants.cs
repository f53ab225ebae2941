using Newtonsoft.Json;
using zenririx.CSOM.Normalizers.FieldValues;

namespace zenririx.CSOM.Normalizers.FromRaw.DefaultValuesProviders
{
    /// <summary>
    /// Default values shared by the default value providers.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// An empty location as the JSON that LocationValueProvider reads.
        /// </summary>
        public static readonly string LocationComplexJsonDefaultValue = JsonConvert.SerializeObject(new FieldLocationValue());
    }
}
