/*
 * Satisfies IActionExecutionExternalDataProvider without supporting its one operation:
 * UpdateAPIDeploymentActionAsync throws NotSupportedException, which surfaces as a faulted task
 * because the method is async.
 */
using zenririx.Common.ServiceData;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerAPI.DTO.SM;
using System.Threading.Tasks;

namespace zenririx.SPNotifications.Common.Providers
{
    public class ActionExecutionExternalDataProvider : IActionExecutionExternalDataProvider
    {
        public async Task<ServiceResponse<UpdateAPIDeploymentActionResponseDTO>> UpdateAPIDeploymentActionAsync(UpdateAPIDeploymentActionRequestDTO model)
        {
            throw new System.NotSupportedException();
        }
    }
}
