/*
 * Exposes three HTTP endpoints for aggregations, with CORS open to any origin, header and method:
 * save a configuration, check a configuration for loops, and list aggregation functions. Each
 * action opens its own UnitOfWork and disposes it before it returns. The first two actions build
 * an AggregationConfigurationManager from the configuration's Id, that unit of work and the
 * inherited QueueManager. Only the loop check catches exceptions, logging them to telemetry and
 * answering 500; exceptions in the other two actions are not caught here.
 */
using zenririx.Common.ServiceData.Calculations.Aggregations;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.API.Configuration;
using zenririx.SPNotifications.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Cors;

namespace zenririx.SPNotifications.API.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class AggregationsController : CalculationsController
    {
        [HttpPost]
        [Route("api/aggregations/configuration")]
        public IHttpActionResult CreateConfiguration([FromBody] AggregationConfigurationModel configuration)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var manager = new AggregationConfigurationManager(configuration.Id, unitOfWork, QueueManager);
                // The inherited GetManagerForDelete picks this manager from the incoming
                // configuration, and it is handed to Create together with that configuration.
                IConfigurationManager deleteManager = GetManagerForDelete(configuration, unitOfWork);
                manager.Create(configuration, deleteManager);

                return Ok();
            }
        }

        [HttpPost]
        [Route("api/aggregations/verifyloops")]
        public IHttpActionResult VeryfyLoops([FromBody] AggregationConfigurationModel configuration)
        {
            try
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    var manager = new AggregationConfigurationManager(configuration.Id, unitOfWork, QueueManager);
                    var result = manager.VerifyLoopsForCalculation(configuration);
                    return Ok(result);
                }
            }
            catch (Exception ex)
            {
                // Configuration may be null here, for example when an empty body makes
                // configuration.Id throw above, so the null-conditional reads with empty-string
                // fallbacks stop the logging call from throwing too.
                TelemetryLogger.TrackException(ex, new TelemetryInfo
                {
                    Properties = new Dictionary<string, string>
                    {
                        { "Message", "Failed to verify loops for aggregation"},
                        { "ConfigurationId", configuration?.Id.ToString() ?? string.Empty},
                        { "WebUrl", configuration?.WebUrl ?? string.Empty }
                    }
                });

                return Content(HttpStatusCode.InternalServerError, new HttpError("Failed to verify loops for the aggregation."));
            }
        }

        [HttpGet]
        [Route("api/aggregations/types/groups/{groupType}")]
        public IHttpActionResult GetAggregationTypes(AggregationGroupType groupType)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                // Any group type other than the enum's default value asks the repository for
                // numeric functions only; the default value passes false.
                var onlyNumeric = groupType != default(AggregationGroupType);

                var items = unitOfWork.AggregationFunctionsRepository.Get(onlyNumeric).Select(x => new AggregationTypeModel
                {
                    Type = x.Id,
                    Text = x.DisplayName
                });

                return Ok(items);
            }
        }
    }
}
