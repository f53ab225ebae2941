/*
 * Wraps the triggered-action endpoints of a remote web API as static async calls. Each method
 * builds a URL from the base address held in the "ApiUrl" app setting and hands it to
 * ServiceConnector. Reads use GetAsync, while writes and state changes use PostAsync with a DTO
 * body. The typed calls return a ServiceResponse, and the history export returns the raw
 * HttpResponseMessage. The methods share no state beyond that setting, and no call order is
 * needed.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using zenririx.Common.ServiceData.BA.TriggeredActions;
using zenririx.Common.ServiceData.Calculations;

namespace zenririx.Common.ServiceData.TriggeringActions.TriggeredActions
{
  public static partial class TriggeredActionsService
  {
    /// <summary>
    /// Read from configuration on each access. If the key is missing, the indexer yields null and
    /// interpolation leaves the path starting at "/services".
    /// </summary>
    private static string WebApiUrl
    {
      get { return ConfigurationManager.AppSettings["ApiUrl"]; }
    }

    /// <summary>
    /// webUrl is always URL-encoded. listUrl is added, also encoded, only when non-empty, so a null
    /// listUrl gives just "...triggered-actions?webUrl=...".
    /// </summary>
    public static async Task<ServiceResponse<List<TriggeredActionDTO>>> GetTriggeredActions(Guid solutionId, string listUrl, string webUrl)
    {
      return await ServiceConnector.GetAsync<List<TriggeredActionDTO>>($"{WebApiUrl}/services/solutions/{solutionId}/triggered-actions?webUrl={System.Web.HttpUtility.UrlEncode(webUrl)}{(string.IsNullOrEmpty(listUrl) ? string.Empty : $"&listUrl={System.Web.HttpUtility.UrlEncode(listUrl)}")}");
    }

    /// <summary>
    /// Posts to the base collection path, while creation posts the same DTO to "/create".
    /// </summary>
    public static async Task<ServiceResponse<TriggeredActionDTO>> UpdateTriggeredAction(TriggeredActionDTO triggeredActionDTO)
    {
      return await ServiceConnector.PostAsync<TriggeredActionDTO>($"{WebApiUrl}/services/triggered-actions", triggeredActionDTO);
    }

    public static async Task<ServiceResponse<TriggeredActionDTO>> CreateTriggeredAction(TriggeredActionDTO triggeredActionDTO)
    {
      return await ServiceConnector.PostAsync<TriggeredActionDTO>($"{WebApiUrl}/services/triggered-actions/create", triggeredActionDTO);
    }

    /// <summary>
    /// Sends the unsaved action so the service can report loops in a LoopVerificationModel.
    /// </summary>
    public static async Task<ServiceResponse<BA.LoopVerificationModel>> VerifyLoopsForTriggeredAction(TriggeredActionDTO triggeredActionDTO)
    {
      return await ServiceConnector.PostAsync<BA.LoopVerificationModel>($"{WebApiUrl}/services/triggered-actions/verify-loops", triggeredActionDTO);
    }

    public static async Task<ServiceResponse<bool>> DeleteTriggeredAction(int id, Guid solutionId)
    {
      // Delete, reactivate and disable all send the action id together with its solution as one
      // reference body instead of path segments.
      var reference = new TriggeredActionReferenceDTO() { Id = id, SolutionId = solutionId };
      return await ServiceConnector.PostAsync<bool>($"{WebApiUrl}/services/triggered-actions/delete", reference);
    }

    public static async Task<ServiceResponse<List<TriggeredActionHistoryModel>>> LoadHistory(int id, int index, int perPage, string timeZoneId)
    {
      // Paging is done by the service: index and perPage pass straight into the query, and
      // timeZoneId selects the zone for the returned history.
      return await ServiceConnector.GetAsync<List<TriggeredActionHistoryModel>>($"{WebApiUrl}/services/triggered-actions/history/{id}?index={index}&perPage={perPage}&timeZoneId={timeZoneId}");
    }

    public static async Task<HttpResponseMessage> ExportHistory(int id, string timeZoneId)
    {
      // Returns the whole response, so the caller reads the file content and headers itself.
      return await ServiceConnector.GetFileAsync<HttpResponseMessage>($"{WebApiUrl}/services/triggered-actions/history/{id}/export?timeZoneId={timeZoneId}");
    }

    public static async Task<ServiceResponse<int>> GetHistoryLogsCount(int id)
    {
      return await ServiceConnector.GetAsync<int>($"{WebApiUrl}/services/triggered-actions/history/{id}/count");
    }

    public static async Task<ServiceResponse<bool>> ReactivateTriggeredAction(int id, Guid solutionId)
    {
      var reference = new TriggeredActionReferenceDTO() { Id = id, SolutionId = solutionId };
      return await ServiceConnector.PostAsync<bool>($"{WebApiUrl}/services/triggered-actions/reactivate", reference);
    }

    public static async Task<ServiceResponse<bool>> DisableTriggeredAction(int id, Guid solutionId)
    {
      var reference = new TriggeredActionReferenceDTO() { Id = id, SolutionId = solutionId };
      return await ServiceConnector.PostAsync<bool>($"{WebApiUrl}/services/triggered-actions/disable", reference);
    }

    public static async Task<ServiceResponse<List<ErrorModel>>> GetUserErrors(int id, int? index)
    {
      // A null index is written as an empty value, giving "...errors?id=5&index=".
      return await ServiceConnector.GetAsync<List<ErrorModel>>($"{WebApiUrl}/services/triggered-actions/errors?id={id}&index={index}");
    }

    public static async Task<ServiceResponse<bool>> DeleteErrorById(int id)
    {
      return await ServiceConnector.GetAsync<bool>($"{WebApiUrl}/services/triggered-actions/errors/{id}");
    }

    public static async Task<ServiceResponse<TriggeredActionHttpTriggerModel>> GetTriggerData(Guid referenceId)
    {
      return await ServiceConnector.GetAsync<TriggeredActionHttpTriggerModel>($"{WebApiUrl}/services/triggered-actions/trigger/{referenceId}");
    }

    public static async Task<ServiceResponse<TriggeredActionHttpTriggerModel>> RenewTriggerKey(Guid referenceId)
    {
      // Uses the same trigger path as GetTriggerData with "/renew" appended, and returns the
      // updated trigger model.
      return await ServiceConnector.GetAsync<TriggeredActionHttpTriggerModel>($"{WebApiUrl}/services/triggered-actions/trigger/{referenceId}/renew");
    }
  }
}
