using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.SetFolderColor
{
    /// <summary>
    /// OData request body <c>{"value": ...}</c> of the drive item tag call the folder colour action sends.
    /// </summary>
    public class odatainBody<T>
    {
        public odatainBody(T value)
        {
            Value = value;
        }

        [JsonProperty("value")]
        public T Value { get; set; }
    }

    /// <summary>
    /// A named entry <c>{"name": ...}</c> of that body (the tag, e.g. "shared-color-3").
    /// </summary>
    public class nameInBody<T>
    {
        public nameInBody(T name)
        {
            Name = name;
        }

        [JsonProperty("name")]
        public T Name { get; set; }
    }
}
