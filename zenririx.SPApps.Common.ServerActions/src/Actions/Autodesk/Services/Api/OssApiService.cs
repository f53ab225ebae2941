/*
 * Wraps Autodesk OSS REST calls for checking and creating buckets and uploading objects through
 * signed S3 URLs. Each method opens its own HttpClient and, except the raw chunk PUT, attaches a
 * bearer token from GetTokenAsync. An upload runs in order: GetFileUploadUrls hands out signed
 * part URLs, UploadFileChunk PUTs each byte range to one of them, and CompleteFileUpload posts the
 * upload key returned with those URLs to finalise the object.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.Autodesk.Services.Api.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace zenririx.SPApps.Common.ServerActions.Actions.Autodesk.Services.Api
{
    public class OssApiService : AutodeskBaseApiService
    {
        public OssApiService(string clientId, string clientSecret) : base(clientId, clientSecret)
        {
        }

        /// <summary>
        /// Returns null when the bucket does not exist (404) and throws for any other non-success
        /// status, so callers can test existence without catching.
        /// </summary>
        public async Task<Bucket> GetBucketDetails(string bucketKey)
        {
            var url = $"{OssApiEndpoint}/buckets/{bucketKey}/details";
            using (var client = new HttpClient())
            {
                var token = await GetTokenAsync();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var response = await client.GetAsync(url);
                var content = await response.Content.ReadAsStringAsync();
                Bucket bucket = null;
                if (response.IsSuccessStatusCode)
                    bucket = JsonConvert.DeserializeObject<Bucket>(content);
                else if (response.StatusCode != HttpStatusCode.NotFound)
                    throw new Exception("Failed to retrieve bucket details: " + response.ReasonPhrase);
                return bucket;
            }
        }

        public async Task<Bucket> CreateBucket(string bucketKey, string policy)
        {
            var url = $"{OssApiEndpoint}/buckets";
            using (var client = new HttpClient())
            {
                var token = await GetTokenAsync();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                // The region header places the new bucket in EMEA; it is sent on every call
                // regardless of input.
                client.DefaultRequestHeaders.Add("x-ads-region", "EMEA");
                var content = new StringContent(JsonConvert.SerializeObject(new { bucketKey, policyKey = policy }), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(url, content);
                var responseContent = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                    return JsonConvert.DeserializeObject<Bucket>(responseContent);
                throw new Exception("Failed to create bucket: " + response.ReasonPhrase);
            }
        }

        /// <summary>
        /// The stream must support Length and Seek, and it is closed when the BinaryReader is
        /// disposed at the end of the upload.
        /// </summary>
        public async Task<ObjectUploadInfo> UploadFileToBucket(string bucketKey, string objectKey, Stream fileStream)
        {
            const long chunkSize = 5 * 1024 * 1024;
            var fileRemaining = fileStream.Length;
            long offset = 0;
            // Caps how many part URLs are requested from the service in one call, not the number
            // of attempts per chunk.
            var retries = 25;
            //Counting the number of chunks that the files will be split into
            var chunkCount = (int)Math.Round((double)(fileRemaining / chunkSize)) + 1;
            var chunkCompleted = 0;
            List<string> urls = new List<string>();
            string uploadKey = null;
            using (var reader = new BinaryReader(fileStream))
            {
                while (chunkCompleted < chunkCount)
                {
                    // End offset of the current chunk, clipped to the stream length so the last
                    // chunk is shorter.
                    var length = Math.Min((chunkCompleted + 1) * chunkSize, fileStream.Length);
                    var rangeLength = length - offset;
                    var fileData = new byte[rangeLength];
                    var chunkRetry = 0;
                    // Seeking to the chunk start on each pass keeps reads aligned with offset
                    // whatever the stream position was.
                    reader.BaseStream.Seek(offset, SeekOrigin.Begin);
                    reader.Read(fileData, 0, (int)rangeLength);
                    while (true)
                    {
                        chunkRetry++;
                        if (urls.Count == 0)
                        {
                            // Requests URLs starting at the current part number; for 3 chunks the
                            // first call asks parts=3, firstpart=1, and if part 2 then fails the
                            // next call asks parts=2, firstpart=2.
                            var resp = await GetFileUploadUrls(bucketKey, objectKey, Math.Min(chunkCount - chunkCompleted, retries), chunkCompleted + 1);
                            // The upload key from the latest URL batch is the one passed to
                            // CompleteFileUpload.
                            uploadKey = resp.UploadKey;
                            urls = resp.Urls;
                        }
                        // Every attempt takes the next URL off the list. After a failure the list is
                        // discarded, so a retry gets a fresh URL for the same part number.
                        var uploadUrl = urls[0];
                        urls.RemoveAt(0);
                        try
                        {
                            await UploadFileChunk(uploadUrl, fileData);
                            break;
                        }
                        catch (Exception e)
                        {
                            //if an error occurs, the chunk is tried up to 3 times, each time with a new url.
                            Console.WriteLine(e.Message);
                            urls.Clear();
                            if (chunkRetry == 3)
                                throw;
                        }
                    }
                    chunkCompleted++;
                    // The next chunk starts where this one ended, so chunks are contiguous and
                    // non-overlapping.
                    offset = length;
                    fileData = null;
                }
            }
            // Finalising requires every part to have been PUT; the service assembles them under
            // the upload key.
            return await CompleteFileUpload(bucketKey, objectKey, uploadKey);
        }

        /// <summary>
        /// The object key is URL-encoded for the path; parts and firstPart select which part
        /// numbers the returned URLs cover.
        /// </summary>
        public async Task<SignedS3UploadResponse> GetFileUploadUrls(string bucketKey, string objectKey, int parts = 1, int firstPart = 1)
        {
            var url = $"{OssApiEndpoint}/buckets/{bucketKey}/objects/{HttpUtility.UrlEncode(objectKey)}/signeds3upload?parts={parts}&firstpart={firstPart}";
            using (var client = new HttpClient())
            {
                var token = await GetTokenAsync();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<SignedS3UploadResponse>(content);
            }
        }

        /// <summary>
        /// No Authorization header is set here; the chunk URL is used exactly as returned by
        /// GetFileUploadUrls, and any non-success status throws so the caller can retry.
        /// </summary>
        public async Task UploadFileChunk(string chunkUrl, byte[] buffer)
        {
            using (var client = new HttpClient())
            {
                var content = new ByteArrayContent(buffer);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                var response = await client.PutAsync(chunkUrl, content);
                response.EnsureSuccessStatusCode();
            }
        }

        public async Task<ObjectUploadInfo> CompleteFileUpload(string bucketKey, string objectKey, string uploadKey)
        {
            var url = $"{OssApiEndpoint}/buckets/{HttpUtility.UrlEncode(bucketKey)}/objects/{HttpUtility.UrlEncode(objectKey)}/signeds3upload";
            using (var client = new HttpClient())
            {
                var token = await GetTokenAsync();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                // A null upload key is sent as an empty string rather than a JSON null.
                var content = new StringContent(JsonConvert.SerializeObject(new { uploadKey = uploadKey ?? string.Empty }));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await client.PostAsync(url, content);
                response.EnsureSuccessStatusCode();
                var responseContent = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<ObjectUploadInfo>(responseContent);
            }
        }
    }
}
