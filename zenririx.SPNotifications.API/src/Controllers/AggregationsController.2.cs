/*
 * Exposes HTTP endpoints for aggregation configurations: creating one, checking one for loops, and
 * listing the available aggregation function types. Each action opens its own UnitOfWork in a
 * using block, so its data access is scoped to that one request and disposed when the action
 * returns. Creating and verifying both build an AggregationConfigurationManager from the posted
 * configuration's Id, the unit of work and the inherited QueueManager.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using zenririx.Common.ServiceData.Calculations.Aggregations;
using zenririx.SPNotifications.API.Configuration;
using zenririx.SPNotifications.DataAccess;

namespace zenririx.SPNotifications.API.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class AggregationsController : CalculationsController
    {
        [HttpPost]
        [Route("api/aggregations/configuration")]
        public IHttpActionResult CreateConfiguration([FromBody] AggregationConfigurationModel configuration)
        {
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                AggregationConfigurationManager aggregationConfigManager =
                new AggregationConfigurationManager(configuration.Id, unitOfWork, QueueManager);

                // The manager returned here is built against the same unit of work and is handed
                // to Create along with the posted model.
                var configManager = GetManagerForDelete(configuration, unitOfWork);

                aggregationConfigManager.Create(configuration, configManager);

                return Ok();
            }
        }

        [HttpPost]
        [Route("api/aggregations/verifyloops")]
        public IHttpActionResult VeryfyLoops([FromBody] AggregationConfigurationModel configuration)
        {
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                AggregationConfigurationManager aggregationConfigManager =
                    new AggregationConfigurationManager(configuration.Id, unitOfWork, QueueManager);

                var result = aggregationConfigManager.VerifyLoopsForCalculation(configuration);

                return Ok(result);
            }
        }

        [HttpGet]
        [Route("api/aggregations/types/groups/{groupType}")]
        public IHttpActionResult GetAggregationTypes(AggregationGroupType groupType)
        {
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                // Every group type except None sets the flag passed to the repository's Get, and
                // None passes false.
                bool groupTypeVisibilityFilter = groupType != AggregationGroupType.None;
                // Each function row is projected to its Id and DisplayName, which become the Type
                // and Text of the returned model.
                var aggregationTypesList = unitOfWork.AggregationFunctionsRepository.Get(groupTypeVisibilityFilter)
                    .Select(x => new AggregationTypeModel
                    {
                        Type = x.Id,
                        Text = x.DisplayName
                    });
                return Ok(aggregationTypesList);
            }
        }
    }
}
