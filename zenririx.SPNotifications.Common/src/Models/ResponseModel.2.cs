/*
 * Wraps a JSON response whose "value" array is read into a list of T.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace zenririx.SPNotifications.Common.Models
{
    public class ResponseModel<T>
    {
        [JsonProperty(PropertyName = "value")]
        public List<T> Value { get; set; }
    }
}
