using System.Collections.Generic;
using Newtonsoft.Json;

namespace zenririx.SPNotifications.Common.Models
{
    /// <summary>
    /// Response model
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ResponseModel<T>
    {
        /// <summary>
        /// Gets or sets value
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public List<T> Value { get; set; }
    }
}
