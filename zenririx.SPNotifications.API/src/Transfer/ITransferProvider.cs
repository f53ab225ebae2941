/*
 * Declares the contract for transfer providers: a Family string, plus methods that read transfers,
 * site inventory, solution ids and per-tenant counts, and methods that provision, clear,
 * initialize, delete, restore or convert configurations at solution, list or field scope. Every
 * member except Family takes a UnitOfWork supplied by the caller.
 */
using zenririx.Common.ServiceData.BA.SiteTransfer;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.WebJob;
using System;
using System.Collections.Generic;
using System.Web;

namespace zenririx.SPNotifications.API.Transfer
{
    /// <summary>
    /// Internal, so only types in this assembly can implement or call it.
    /// </summary>
    internal interface ITransferProvider
    {
        string Family { get; }

        List<BaseTransferModel> GetTransfers(UnitOfWork unitOfWork, TransferContainerModel container);

        /// <summary>
        /// Takes the same List&lt;BaseTransferModel&gt; type that GetTransfers returns, so that
        /// result can be passed in directly.
        /// </summary>
        void ProvisionConfigurations(List<BaseTransferModel> transfers, TransferContainerModel container, UnitOfWork unitOfWork);

        void ClearConfigurationsForList(Guid solutionId, string webUrl, string listUrl, UnitOfWork unitOfWork);
        System.Collections.Generic.IEnumerable<System.Guid> GetSolutionIdsForSite(UnitOfWork unitOfWork, Guid tenantId, string webUrl);

        System.Collections.Generic.IDictionary<string, int> GetSiteCountsForTenant(UnitOfWork unitOfWork, Guid tenantId);

        void ClearConfigurationsForField(Guid solutionId, string webUrl, string listUrl, string fieldName, UnitOfWork unitOfWork);

        void ClearConfigurationsForSolution(Guid solutionId, string webUrl, UnitOfWork unitOfWork);

        void InitConfigurations(PublishData publishData, UnitOfWork unitOfWork);
        void DeleteConfigurations(PublishData publishData, UnitOfWork unitOfWork);
        /// <summary>
        /// Unlike ClearConfigurationsForSolution, the caller also chooses a DeleteMethodType.
        /// </summary>
        void DeleteConfigurationsForSolution(Guid solutionId, string webUrl, UnitOfWork unitOfWork, DeleteMethodType deleteMethod);
        List<SiteInventoryItem> GetInventoryForSolution(Guid solutionId, string webUrl, UnitOfWork unitOfWork);

        /// <summary>
        /// UnitOfWork comes first here and in ConvertDeploymnetToSolution, but last in the Clear
        /// and Delete methods.
        /// </summary>
        void RestoreConfigurations(UnitOfWork unitOfWork, Guid solutionId, string webUrl);

        void ConvertDeploymnetToSolution(UnitOfWork unitOfWork, Guid solutionId, Guid oldSolutionId, string webUrl);
    }
}
