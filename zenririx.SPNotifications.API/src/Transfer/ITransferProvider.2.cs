/*
 * Declares the internal contract for a transfer provider: reading transfer models for a container,
 * provisioning them, clearing configurations at solution, list or field scope, and steps keyed by
 * publish data or by solution id and web URL. Every member takes the caller's UnitOfWork.
 */
#region Usings

using System;
using System.Collections.Generic;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;

#endregion

namespace zenririx.SPNotifications.API.Transfer
{
    /// <summary>
    /// With no access modifier, the interface is internal to its assembly.
    /// </summary>
    interface ITransferProvider
    {
        List<BaseTransferModel> GetTransfers(UnitOfWork unitOfWork, TransferContainerModel container);
        /// <summary>
        /// Accepts a list of the same model type that GetTransfers returns.
        /// </summary>
        void ProvisionConfigurations(List<BaseTransferModel> transfers, TransferContainerModel container, UnitOfWork unitOfWork);
        void ClearConfigurationsForList(Guid solutionId, string webUrl, string listUrl, UnitOfWork unitOfWork);
        void ClearConfigurationsForField(Guid solutionId, string webUrl, string listUrl, string fieldName, UnitOfWork unitOfWork);
        void ClearConfigurationsForSolution(Guid solutionId, string webUrl, UnitOfWork unitOfWork);
        void InitConfigurations(PublishData publishData, UnitOfWork unitOfWork);
        void DeleteConfigurations(PublishData publishData, UnitOfWork unitOfWork);
        void RestoreConfigurations(UnitOfWork unitOfWork, Guid solutionId, string webUrl);
        /// <summary>
        /// Takes both a new and an old solution id for one web URL.
        /// </summary>
        void ConvertDeploymnetToSolution(UnitOfWork unitOfWork, Guid solutionId, Guid oldSolutionId, string webUrl);
    }
}
