/*
 * Adds metadata inheritance endpoints on top of CalculationsController, reusing its shared
 * QueueManager and its GetManagerForDelete helper. Create builds a MetadataConfigurationManager
 * for the incoming id and hands it both the model and a second manager. VerifyLoops only asks the
 * manager to check the configuration for loops and returns what it reports.
 */
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.Calculations.MetadataInheritance;
using zenririx.Common.SPAccessProvider;
using zenririx.SPNotifications.API.Configuration;
using zenririx.SPNotifications.API.Helpers;
using zenririx.SPNotifications.DataAccess;
using System.Web.Http;
using System.Web.Http.Cors;

namespace zenririx.SPNotifications.API.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class MetadataInheritanceController : CalculationsController
    {
        [HttpPost]
        [Route("api/metadata/configuration")]
        public IHttpActionResult Create([FromBody] MetadataConfigurationModel configuration)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var mimManager = new MetadataConfigurationManager(configuration.Id, unitOfWork, this.QueueManager);

                // This manager is resolved through the inherited helper by the configuration's
                // OriginalCalculationType, not by its current type, and is passed into Create
                // alongside the model.
                var manager = GetManagerForDelete(configuration, unitOfWork);
                mimManager.Create(configuration, manager);

                return Ok();
            }
        }

        [HttpPost]
        [Route("api/metadata/verifyloops")]
        public IHttpActionResult VerifyLoops([FromBody] MetadataConfigurationModel configuration)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var mimManager = new MetadataConfigurationManager(configuration.Id, unitOfWork, this.QueueManager);

                var result = mimManager.VerifyLoopsForCalculation(configuration);
                return Ok(result);
            }
        }
    }
}
