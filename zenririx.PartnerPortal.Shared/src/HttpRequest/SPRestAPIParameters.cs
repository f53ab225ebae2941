/*
 * Holds the settings for one REST call: target URI, verb, body object, extra headers, JSON
 * serializer settings and retry values. The constructor sets the defaults a caller overrides.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace zenririx.PartnerPortal.Shared.HttpRequest
{
    /// <summary>
    /// One extra request header, given as a name and value pair.
    /// </summary>
    public class AdditionalHeaderModel
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class SPRestAPIParameters
    {
        /// <summary>
        /// The defaults are POST, RetryCount 5, no extra headers and camel-case JSON names, so a
        /// Body property FirstName is written as firstName.
        /// </summary>
        public SPRestAPIParameters()
        {
            Method = HttpMethod.Post;
            RetryCount = 5;
            RetryDelay = 10000;
            AdditionalHeaders = null;
            SerializerSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
        }

        public Uri RequestUri { get; set; }

        public HttpMethod Method { get; set; }
        
        public object Body { get; set; }

        /// <summary>
        /// Null by default, so a consumer has to allow for the list being absent.
        /// </summary>
        public List<AdditionalHeaderModel> AdditionalHeaders { get; set; }
        
        public JsonSerializerSettings SerializerSettings { get; set; }

        public int RetryCount { get; set; }
        public int RetryDelay { get; set; }
    }
}
