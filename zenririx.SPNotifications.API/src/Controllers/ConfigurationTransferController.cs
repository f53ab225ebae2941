/*
 * Moves configurations between solutions and deployments by fanning each request out to every
 * provider from TransferProvidersFactory. Endpoints export a solution's configurations into a
 * TransfersDto stamped with the backend version, provision an incoming TransfersDto, and convert a
 * deployment to a solution. Others activate or remove the configurations of a publish record, or
 * restore a solution. Site URLs are normalized with SiteUrlNormalizer before use, and each
 * operation runs its providers in order against one UnitOfWork. Most POST endpoints catch
 * exceptions and report the message in a ServiceResponse<bool> whose Result stays false, instead
 * of failing the HTTP call.
 */
using zenririx.Common.ServiceData;
using zenririx.Common.ServiceData.SolutionManagement.Enums;
using zenririx.Common.SPAccessProvider;
using zenririx.SPApps.Common.ServerUtilities.Extensions;
using zenririx.SPNotifications.API.Helpers;
using zenririx.SPNotifications.API.Transfer;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using System;
using System.Web.Http;

namespace zenririx.SPNotifications.API.Controllers
{
    public class ConfigurationTransferController : ApiController
    {
        [HttpGet]
        [Route("api/transfer")]
        public IHttpActionResult GetConfigurations(Guid solutionId, string webUrl)
        {
            solutionId.ArgumentNotNull(nameof(solutionId));
            webUrl.ArgumentNotNull(nameof(webUrl));

            // The export passes empty customer and publish ids and the Default deployment context;
            // only the solution id and the normalized URL differ between calls.
            var container = TransferContainerModel.Create(solutionId, SiteUrlNormalizer.NormalizeSiteUrl(webUrl, solutionId), Guid.Empty, Guid.Empty,
                DeploymentContextType.Default);

            var producersFactory = new TransferProvidersFactory();
            var providers = producersFactory.GetProviders();

            using (var unitOfWork = new UnitOfWork())
            {
                // Each provider appends its transfers to the single Transfers list, in the order
                // GetProviders returns the providers, next to BackendVersion.
                var resultTransfer = new TransfersDto()
                {
                    BackendVersion = AssemblyVersionHelper.BackendVersion,
                };

                foreach (var provider in providers)
                {
                    var transferData = provider.GetTransfers(unitOfWork, container);
                    resultTransfer.Transfers.AddRange(transferData);
                }

                return Ok(resultTransfer);
            }
        }

        [HttpPost]
        [Route("api/transfer/deploymenttosolution/{solutionId}")]
        public IHttpActionResult DeploymentToSolutionTransfer(Guid solutionId, Guid newSolutionId, string webUrl)
        {
            // Result starts false and becomes true only after every provider has converted without
            // throwing.
            ServiceResponse<bool> response = new ServiceResponse<bool>
            {
                Result = false,
            };

            // These argument checks sit outside the try block, so their exceptions fail the
            // request instead of being wrapped in the response.
            if (string.IsNullOrEmpty(webUrl))
            {
                throw new ArgumentNullException(nameof(webUrl));
            }

            if (Guid.Empty == solutionId)
            {
                throw new ArgumentNullException(nameof(solutionId));
            }

            if (Guid.Empty == newSolutionId)
            {
                throw new ArgumentNullException(nameof(newSolutionId));
            }

            try
            {
                var producersFactory = new TransferProvidersFactory();
                var providers = producersFactory.GetProviders();

                using (var unitOfWork = new UnitOfWork())
                {
                    foreach (var provider in providers)
                    {
                        // The URL is normalized against the old solutionId and recomputed for each
                        // provider from the same inputs.
                        var normalizedWebUrl = SiteUrlNormalizer.NormalizeSiteUrl(webUrl, solutionId);
                        // Each provider converts its own records from solutionId to newSolutionId;
                        // a throw stops the remaining providers and is reported through
                        // response.Error. No Save is called in this method.
                        provider.ConvertDeploymnetToSolution(unitOfWork, newSolutionId, solutionId, normalizedWebUrl);
                    }
                }

                response.Result = true;
            }
            catch (Exception ex)
            {
                // Only the exception message is returned; the stack trace and any inner exceptions
                // are dropped.
                response.Error = new ServiceError()
                {
                    ErrorMessage = ex.Message,
                };
            }

            return Ok(response);
        }

        [HttpPost]
        [Route("api/transfer/{solutionId}/{customerId}")]
        public IHttpActionResult SaveConfigurations(
            TransfersDto data,
            Guid customerId,
            Guid solutionId,
            string webUrl,
            Guid publishId,
            DeploymentContextType deploymentContextType)
        {
            // Neither these checks nor the provisioning below are wrapped in try/catch, so any
            // failure surfaces as a failed request rather than as a ServiceResponse.
            data.ArgumentNotNull(nameof(data));
            if (string.IsNullOrEmpty(webUrl))
            {
                throw new ArgumentNullException(nameof(webUrl));
            }

            if (Guid.Empty == solutionId)
            {
                throw new ArgumentNullException(nameof(solutionId));
            }

            // The container passes the customer id, publish id and deployment context through to
            // every provider, together with the normalized URL.
            var container = TransferContainerModel.Create(
                solutionId,
                SiteUrlNormalizer.NormalizeSiteUrl(webUrl, solutionId),
                customerId,
                publishId,
                deploymentContextType);

            var producersFactory = new TransferProvidersFactory();
            var providers = producersFactory.GetProviders();

            using (var unitOfWork = new UnitOfWork())
            {
                foreach (var provider in providers)
                {
                    // Every provider receives the full Transfers list and works through the same
                    // UnitOfWork.
                    provider.ProvisionConfigurations(data.Transfers, container, unitOfWork);
                }
            }

            return Ok();
        }

        [HttpPost]
        [Route("api/transfer/{publishId}/activate")]
        public IHttpActionResult ActivateConfigurations(Guid publishId, ContextProviderType providerType)
        {
            ServiceResponse<bool> response = new ServiceResponse<bool>
            {
                Result = false,
            };

            try
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    // The provider type is stored on the publish record and saved before any
                    // provider runs, so it stays committed even if a provider throws later. When
                    // the call returns null, nothing is initialized and Result stays false with no
                    // error set.
                    var publishDate = unitOfWork.PublishDataRepository.SetContextProviderType(publishId, providerType);
                    unitOfWork.Save();

                    if (null != publishDate)
                    {
                        var producersFactory = new TransferProvidersFactory();
                        var providers = producersFactory.GetProviders();

                        foreach (var provider in providers)
                        {
                            // Each provider initializes its configurations for this publish
                            // record, in provider order.
                            provider.InitConfigurations(publishDate, unitOfWork);
                        }

                        response.Result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                response.Error = new ServiceError()
                {
                    ErrorMessage = ex.Message,
                };
            }

            return Ok(response);
        }

        [HttpPost]
        [Route("api/transfer/{publishId}/remove")]
        public IHttpActionResult DeleteConfigurations(Guid publishId)
        {
            ServiceResponse<bool> response = new ServiceResponse<bool>
            {
                Result = false,
            };

            try
            {
                DataAccess.Entities.PublishData publishDate = null;

                using (var unitOfWork = new UnitOfWork())
                {
                    // Unlike activation, this only reads the publish record; an unknown publishId
                    // leaves Result false without an error.
                    publishDate = unitOfWork.PublishDataRepository.GetByPublishId(publishId);
                    if (null != publishDate)
                    {
                        var producersFactory = new TransferProvidersFactory();
                        var providers = producersFactory.GetProviders();

                        foreach (var provider in providers)
                        {
                            // Each provider removes its own configurations for the publish record;
                            // no Save is called in this method.
                            provider.DeleteConfigurations(publishDate, unitOfWork);
                        }

                        response.Result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                response.Error = new ServiceError()
                {
                    ErrorMessage = ex.Message,
                };
            }

            return Ok(response);
        }

        [HttpPost]
        [Route("api/restore/{solutionId}")]
        public IHttpActionResult RestoreConfiguration(Guid solutionId, string webUrl, bool force = false)
        {
            ServiceResponse<bool> response = new ServiceResponse<bool>
            {
                Result = false,
            };

            try
            {
                // These checks are inside the try, so a missing URL or an empty solutionId comes
                // back as an error message in the ServiceResponse rather than as an exception.
                if (string.IsNullOrEmpty(webUrl))
                {
                    throw new ArgumentNullException(nameof(webUrl));
                }

                if (Guid.Empty == solutionId)
                {
                    throw new ArgumentNullException(nameof(solutionId));
                }

                // The normalized URL replaces the parameter and is used in both the check phase
                // and the restore phase.
                webUrl = SiteUrlNormalizer.NormalizeSiteUrl(webUrl, solutionId);

                var producersFactory = new TransferProvidersFactory();
                var providers = producersFactory.GetProviders();

                using (var unitOfWork = new UnitOfWork())
                {
                    var container = TransferContainerModel.Create(solutionId, webUrl, Guid.Empty, Guid.Empty,
                        DeploymentContextType.Default);

                    // In the first phase, any provider that still has configurations for the
                    // solution either clears them when force is set or aborts the whole restore.
                    // For example, with force false and one provider returning 3 transfers, the
                    // exception stops everything before any provider restores.
                    foreach (var provider in providers)
                    {
                        var transferData = provider.GetTransfers(unitOfWork, container);
                        if (0 < transferData.Count)
                        {
                            if (force)
                            {
                                provider.ClearConfigurationsForSolution(solutionId, webUrl, unitOfWork);
                            }
                            else
                            {
                                throw new Exception("There are active configurations in current solution.");
                            }
                        }
                    }
                }

                // The second phase runs in a fresh UnitOfWork, separate from the one used for
                // checking and clearing. Every provider restores in order, and Result becomes true
                // only if none of them throws.
                using (var unitOfWork = new UnitOfWork())
                {
                    foreach (var provider in providers)
                    {
                        provider.RestoreConfigurations(unitOfWork, solutionId, webUrl);
                    }

                    response.Result = true;
                }
            }
            catch (Exception ex)
            {
                response.Error = new ServiceError()
                {
                    ErrorMessage = ex.Message,
                };
            }

            return Ok(response);
        }
    }
}
