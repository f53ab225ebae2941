/*
 * Json.NET targets for the OSS and Model Derivative replies. Each JsonProperty names the JSON
 * field a property is read from, so renaming a C# property keeps the mapping, but a changed JSON
 * name does not. Members absent from a reply stay at their defaults, null or zero.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.Autodesk.Services.Api.Models
{
    // Written from their callers (OssApiService, UploadFileToAutodeskAction): the JSON replies of the
    // Autodesk OSS and Model Derivative APIs, with the members the code reads.
    public class Bucket
    {
        [JsonProperty("bucketKey")]
        public string BucketKey { get; set; }

        [JsonProperty("bucketOwner")]
        public string BucketOwner { get; set; }

        [JsonProperty("createdDate")]
        public long CreatedDate { get; set; }

        [JsonProperty("policyKey")]
        public string PolicyKey { get; set; }
    }

    public class SignedS3UploadResponse
    {
        [JsonProperty("uploadKey")]
        public string UploadKey { get; set; }

        /// <summary>
        /// One URL per entry as listed in the reply; null when the reply has no urls field.
        /// </summary>
        [JsonProperty("urls")]
        public List<string> Urls { get; set; }
    }

    public class ObjectUploadInfo
    {
        [JsonProperty("bucketKey")]
        public string BucketKey { get; set; }

        [JsonProperty("objectId")]
        public string ObjectId { get; set; }

        [JsonProperty("objectKey")]
        public string ObjectKey { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }
    }

    public class TranslationJobResponse
    {
        [JsonProperty("result")]
        public string Result { get; set; }

        /// <summary>
        /// The URN the translation job reply returns for the encoded object.
        /// </summary>
        [JsonProperty("urn")]
        public string Urn { get; set; }
    }
}
