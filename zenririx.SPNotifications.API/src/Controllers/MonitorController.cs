/*
 * Health-check endpoints that report whether background action processing has overdue or failed
 * work. Each builds a ServiceResponse that defaults to IsSuccessExecution true and queries one
 * repository inside its own UnitOfWork. When the query returns a record, the result is replaced
 * with a failure carrying that action's identifier and CreatedTime. Calls are allowed without
 * authentication.
 */
using zenririx.Common.ServiceData;
using zenririx.SPApps.Common.ServerAPI.DTO.Notifications.Monitor;
using zenririx.SPNotifications.API.Helpers;
using zenririx.SPNotifications.DataAccess;
using System.Web.Http;

namespace zenririx.SPNotifications.API.Controllers
{
    [AllowAnonymous]
    public class MonitorController : ApiController
    {
        [HttpPost]
        [Route("api/monitor/checkactionsexecution")]
        public IHttpActionResult CheckActionsExecution(CheckActionsExecutionRequestDTO requestData)
        {
            var boundaryResponse = new ServiceResponse<CheckActionsExecutionResponseDTO>
            {
                Result = new CheckActionsExecutionResponseDTO
                {
                    IsSuccessExecution = true
                }
            };

            using (var unitOfWork = new UnitOfWork())
            {
                // The repository decides which action counts as overdue for the given minutes, and
                // only the one record it returns is reported. For example, with
                // TimeIntervalInMinutes 30, a matching action turns the response into a failure
                // carrying its Hash and CreatedTime.
                var action = unitOfWork.ActionsRepository.GetOverdueActionExecution(requestData.TimeIntervalInMinutes);

                if (null != action)
                {
                    boundaryResponse.Result = new CheckActionsExecutionResponseDTO
                    {
                        IsSuccessExecution = false,
                        ActionHash = action.Hash,
                        ActionStartTime = action.CreatedTime
                    };
                }

                return Ok(boundaryResponse);
            }
        }

        [HttpPost]
        [Route("api/monitor/checktriggeractionsexecution")]
        public IHttpActionResult CheckTriggerActionsExecution(CheckActionsExecutionRequestDTO requestData)
        {
            var boundaryResponse = new ServiceResponse<CheckHttpTriggerActionsExecutionResponseDTO>
            {
                Result = new CheckHttpTriggerActionsExecutionResponseDTO
                {
                    IsSuccessExecution = true
                }
            };

            using (var unitOfWork = new UnitOfWork())
            {
                // Same pattern as CheckActionsExecution but against the HTTP trigger actions
                // repository, and the failure carries TriggeredActionId instead of a hash.
                var action = unitOfWork.HttpTriggerActionsRepository.GetOverdueActionExecution(requestData.TimeIntervalInMinutes);
                if (null != action)
                {
                    boundaryResponse.Result = new CheckHttpTriggerActionsExecutionResponseDTO
                    {
                        IsSuccessExecution = false,
                        TriggeredActionId = action.TriggeredActionId,
                        ActionStartTime = action.CreatedTime
                    };
                }

                return Ok(boundaryResponse);
            }
        }

        [HttpPost]
        [Route("api/monitor/hasfailedneedtodeleteactions")]
        public IHttpActionResult HasFailedNeedToDeleteActions()
        {
            // Takes no input. Any action the repository returns as failed and needing deletion
            // flips the response to a failure. It reuses CheckActionsExecutionResponseDTO, so the
            // caller reads the same fields as for overdue actions.
            var boundaryResponse = new ServiceResponse<CheckActionsExecutionResponseDTO>
            {
                Result = new CheckActionsExecutionResponseDTO
                {
                    IsSuccessExecution = true
                }
            };

            using (var unitOfWork = new UnitOfWork())
            {
                var action = unitOfWork.ActionsRepository.GetFailedNeedToDeleteAction();

                if (null != action)
                {
                    boundaryResponse.Result = new CheckActionsExecutionResponseDTO
                    {
                        IsSuccessExecution = false,
                        ActionHash = action.Hash,
                        ActionStartTime = action.CreatedTime
                    };
                }

                return Ok(boundaryResponse);
            }
        }
    }
}
