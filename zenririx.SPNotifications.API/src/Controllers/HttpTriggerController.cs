/*
 * Accepts a POST for a stored triggered action and records the incoming request for later
 * processing. The action is found by the reference id in the route, and the request is checked
 * against the API key kept in the action's JSON data. Headers, body text and uploaded files are
 * gathered into one HttpTriggerActionJsonDataModel; the files go to the file provider's storage,
 * and only their names and sizes are kept in the model. The serialized model is added through the
 * unit of work and saved, and the new record's id is returned.
 */
using zenririx.Common.ServiceData;
using zenririx.SPNotifications.Common.Providers.HttpTrigger;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.DataJson;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.HttpTrigger;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;

namespace zenririx.SPNotifications.API.Controllers
{
    /// <summary>
    /// No authentication is required here because the check is the API key in the query string,
    /// which Receive compares itself.
    /// </summary>
    [AllowAnonymous]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    // The web-trigger URL (HttpTriggerEndPoint/<referenceId>?apiKey=<key>): stores the request for HttpTriggerWebJob
    public class HttpTriggerController : ApiController
    {
        [HttpPost]
        [Route("api/httptrigger/{referenceId}")]
        public async Task<IHttpActionResult> Receive(Guid referenceId, string apiKey = null)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var triggeredAction = unitOfWork.TriggeredActionsRepository.GetByReferenceId(referenceId);
                // An unknown reference id gives 404 before the key is looked at.
                if (triggeredAction == null)
                {
                    return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "Cannot find the triggered action."));
                }
                // The key must be non-empty and equal to the stored APIKey; a missing key and a
                // wrong key both give 401.
                if (string.IsNullOrEmpty(apiKey) || apiKey != TriggeredActionJsonDataModel.Deserialize(triggeredAction.DataJSON).APIKey)
                {
                    return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.Unauthorized, "The API key is missing or wrong."));
                }

                var data = new HttpTriggerActionJsonDataModel { RequestFilesContainerId = Guid.NewGuid() };
                // Multi-valued headers are joined with ", ", so Accept values a and b become "a,
                // b"; a key present in both collections keeps the content header's value, because
                // that collection comes second.
                foreach (var header in Request.Headers.Concat(Request.Content.Headers))
                {
                    data.RequestHeaders[header.Key] = string.Join(", ", header.Value);
                }

                if (!Request.Content.IsMimeMultipartContent())
                {
                    data.RequestBody = await Request.Content.ReadAsStringAsync();
                }
                else
                {
                    // Parts with a file name are the request's files, stored where the job's file provider reads them;
                    // the other parts are the body.
                    var fileProvider = HttpTriggerFileProviderFactory.GetHttpTriggerFileProvider();
                    foreach (var part in (await Request.Content.ReadAsMultipartAsync()).Contents)
                    {
                        // The file name in Content-Disposition may come quoted, so the quotes are
                        // trimmed before the name is used in the path.
                        var fileName = part.Headers.ContentDisposition?.FileName?.Trim('"');
                        if (string.IsNullOrEmpty(fileName))
                        {
                            // Several body parts are appended one after another with no separator.
                            data.RequestBody += await part.ReadAsStringAsync();
                            continue;
                        }

                        // Every file of this request gets the same fresh RequestFilesContainerId
                        // in its path, together with the action's solution and reference ids.
                        var filePath = fileProvider.GetFilePath(fileName, triggeredAction.SolutionId, referenceId, data.RequestFilesContainerId);
                        var content = await part.ReadAsByteArrayAsync();
                        await fileProvider.UploadFileFromStreamAsync(new MemoryStream(content), filePath, part.Headers.ContentType?.MediaType);
                        // Size is the byte count read from the part, e.g. 2048 for a 2 KB upload.
                        data.RequestFiles.Add(new RequestFileRef { Name = fileName, Size = content.Length });
                    }
                }

                var request = unitOfWork.HttpTriggerActionsRepository.Add(triggeredAction.TenantId, triggeredAction.Id, data.Serialize());
                unitOfWork.Save();

                return Ok(new ServiceResponse<int> { Result = request.Id });
            }
        }
    }
}
