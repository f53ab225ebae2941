/*
 * Exposes HTTP endpoints that read, reactivate, disable and delete calculation configurations, and
 * that page through or delete their stored user errors. Each request opens its own UnitOfWork in a
 * using block. For configuration work it asks ConfigurationManagersFactory for a manager keyed by
 * id and CalculationType, passing the controller's single QueueMessageSender. The endpoints that
 * change state first load the model and compare its SolutionId with the caller's. They throw when
 * the model is missing or belongs to another solution, and only then act. Derived controllers
 * reuse QueueManager and the protected and internal manager helpers.
 */
using zenririx.Common.ServiceData;
using zenririx.SPApps.Common.ServerUtilities.Extensions;
using zenririx.Common.ServiceData.BA.Calculations;
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.Common.ServiceData.Help;
using zenririx.SPNotifications.API.Configuration;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Providers;
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using zenririx.SPNotifications.API.Helpers;

namespace zenririx.SPNotifications.API.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class CalculationsController : ApiController
    {
        /// <summary>
        /// Created once per controller instance in the constructor and handed to every manager that
        /// this controller or a subclass builds, so all of them share one sender.
        /// </summary>
        protected QueueMessageSender QueueManager { get; }

        public CalculationsController()
        {
            this.QueueManager = new QueueMessageSender();
        }

        [HttpGet]
        [Route("api/calculations/{type}/configuration/{id}")]
        public IHttpActionResult GetConfiguration(CalculationType type, int id)
        {
            // The manager is bound to this UnitOfWork, which is disposed when the block ends, so
            // GetModel has to run inside it.
            using (var unitOfWork = new UnitOfWork())
            {
                var configurationManager = CalculationConfigurationManager(type, id, unitOfWork);
                return Ok(configurationManager.GetModel());
            }
        }

        /// <summary>
        /// Builds a new factory on every call; the manager it returns works through the caller's
        /// UnitOfWork and the shared QueueManager.
        /// </summary>
        private IConfigurationManager CalculationConfigurationManager(CalculationType type, int id,  UnitOfWork unitOfWork)
        {
            var managersFactory = new ConfigurationManagersFactory();
            return managersFactory.GetManager(id, type, unitOfWork, this.QueueManager);
        }

        [HttpPost]
        [Route("api/calculations/reactivate")]
        public IHttpActionResult Reactivate(CalculatedFieldReferenceDTO model)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var configurationManager = CalculationConfigurationManager(model.CalculationType, model.Id, unitOfWork);
                var configurationModel = configurationManager.GetModel();
                // A missing configuration, or one whose SolutionId differs from the request's,
                // aborts with an exception before Reactivate runs, so a request can act only on
                // configurations of its own solution.
                if (configurationModel == null || configurationModel.SolutionId != model.SolutionId)
                {
                    throw new Exception("Wrong request");
                }

                configurationManager?.Reactivate();
                return Ok();
            }
        }

        [HttpGet]
        [Route("api/calculations/configurations")]
        public IHttpActionResult GetConfigurations(Guid solutionId, string webUrl, Guid listId)
        {
            using (var provider = new GlobalConfigurationProvider())
            {
                var configurations = provider.GetAllConfigurationsForList(solutionId, webUrl, listId);
                return Ok(configurations);
            }
        }

        [HttpGet]
        [Route("api/calculations/{id}/type/{type}/errors")]
        public IHttpActionResult GetCalculationUserErrors(int id, CalculationType type, int? index)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                // Without an index no query runs and an empty array is returned.
                if (index != null)
                {
                    // Pages through errors ordered by Id, taking at most 10 from offset index; for
                    // example, index 20 yields the 21st to 30th errors. ToList runs the query
                    // before the projection, so Created is turned into a DateTime as a tick count
                    // and CorrelationId into a string in memory, not inside the database query.
                    var userErrors = unitOfWork.UserErrorRepository.GetQueryable(type, id)
                        .OrderBy(x => x.Id)
                        .Skip(index.Value)
                        .Take(10)
                        .ToList()
                        .Select(x => new ErrorModel()
                        {
                            Id = x.Id,
                            Message = x.ErrorMessage,
                            Date = new DateTime(x.Created),
                            CorrelationId = x.CorrelationId.ToString(),
                        }).ToArray();
                    return Ok(userErrors);
                }

                return Ok(new ErrorModel[] { });
            }
        }

        [HttpDelete]
        [Route("api/calculations/errors/{id}")]
        public IHttpActionResult DeleteErrorById(int id)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                // The removal is recorded first and then committed with Save before the response
                // is sent.
                unitOfWork.UserErrorRepository.DeleteById(id);
                unitOfWork.Save();
                return Ok();
            }
        }

        [HttpDelete]
        [Route("api/calculations/configuration")]
        public IHttpActionResult DeleteConfiguration(CalculationListsContainerModel configuration)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var configurationManager = CalculationConfigurationManager(configuration.CalculationType, configuration.Id, unitOfWork);
                var configurationModel = configurationManager?.GetModel();
                if (configurationModel == null || configurationModel.SolutionId != configuration.SolutionId)
                {
                    throw new Exception("Wrong request");
                }

                // Delegates to the protected overload, which asks the factory for a fresh manager
                // for the same id and type and calls Delete with DeleteMethodType.Delete.
                DeleteConfiguration(configuration, unitOfWork, DeleteMethodType.Delete);
                return Ok();
            }
        }

        [HttpPost]
        [Route("api/calculations/disable")]
        public IHttpActionResult DisableConfiguration(CalculatedFieldReferenceDTO model)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var configurationManager = CalculationConfigurationManager(model.CalculationType, model.Id, unitOfWork);
                var configurationModel = configurationManager.GetModel();
                if (configurationModel == null || configurationModel.SolutionId != model.SolutionId)
                {
                    throw new Exception("Wrong request");
                }

                // Disable is called with false; what that flag controls is decided by the manager.
                configurationManager?.Disable(false);
                return Ok();
            }
        }

        /// <summary>
        /// Shared delete path for this controller and its subclasses; deleteMethod is passed
        /// through unchanged, and nothing is deleted when the factory returns no manager.
        /// </summary>
        protected void DeleteConfiguration(CalculationListsContainerModel configuration, UnitOfWork unitOfWork, DeleteMethodType deleteMethod)
        {
            var manager = new ConfigurationManagersFactory();
            var configurationManager = manager.GetManager(
                configuration.Id,
                configuration.CalculationType,
                unitOfWork,
                this.QueueManager);

            configurationManager?.Delete(deleteMethod);
        }

        /// <summary>
        /// Chooses the manager by the configuration's OriginalCalculationType rather than its
        /// CalculationType, so the manager matches the original type even when the two differ.
        /// </summary>
        internal IConfigurationManager GetManagerForDelete(
            CalculationConfigurationModel configuration,
            UnitOfWork unitOfWork)
        {
            var manager = new ConfigurationManagersFactory();
            return manager.GetManager(
                configuration.Id,
                configuration.OriginalCalculationType,
                unitOfWork,
                this.QueueManager);
        }
    }
}
