/*
 * JSON model of an HTTP request's headers, body and file references, plus the Guid of a container
 * for those files. Serialize drops nulls and default values, and through Json.NET's
 * ShouldSerialize naming convention leaves RequestFiles out when that list is null or empty.
 * Deserialize treats null or empty text as a new default model.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.HttpTrigger
{
    public class HttpTriggerActionJsonDataModel
    {
        public Dictionary<string, string> RequestHeaders { get; set; }
        public string RequestBody { get; set; }
        public List<RequestFileRef> RequestFiles { get; set; }        

        public Guid RequestFilesContainerId { get; set; }

        /// <summary>
        /// Every member starts non-null. A fresh model therefore serializes to
        /// {"RequestHeaders":{},"RequestBody":""}: the empty string and empty dictionary are not
        /// defaults, Guid.Empty is the Guid default and the empty file list is suppressed.
        /// </summary>
        public HttpTriggerActionJsonDataModel()
        {
            RequestHeaders = new Dictionary<string, string>();
            RequestBody = string.Empty;
            RequestFiles = new List<RequestFileRef>();
            RequestFilesContainerId = Guid.Empty;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, GetJsonSerializerSettings());
        }
        
        public static HttpTriggerActionJsonDataModel Deserialize(string json)
        {
            HttpTriggerActionJsonDataModel model = null;

            if (string.IsNullOrEmpty(json))
            {
                model = new HttpTriggerActionJsonDataModel();
            }
            else
            {
                // Json.NET builds the object through the constructor first, so members missing
                // from the text keep their constructor defaults. Explicit JSON nulls are skipped
                // as well, leaving those defaults in place.
                model = JsonConvert.DeserializeObject<HttpTriggerActionJsonDataModel>(json, GetJsonSerializerSettings());                
            }

            return model;
        }

        public bool ShouldSerializeRequestFiles()
        {
            return RequestFiles != null && RequestFiles.Count > 0;
        }

        private static JsonSerializerSettings GetJsonSerializerSettings()
        {
            return new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore };
        }
    }
}
