/*
 * Holds the identifiers of one transfer run: solution, web URL, customer and deployment context,
 * plus the publish record for some runs.
 */
using zenririx.Common.SPAccessProvider;
using zenririx.SPNotifications.DataAccess;
using System;

namespace zenririx.SPNotifications.API.Transfer.Models
{
	public partial class TransferContainerModel
	{
		public Guid SolutionId { get; private set; }

		public string WebUrl { get; private set; }
		
		public Guid CustomerIdentifier { get; private set; }

		public DeploymentContextType DeploymentContextType { get; private set; }

		public DataAccess.Entities.PublishData PublishData { get; private set; }

		public static TransferContainerModel Create(Guid solutionId, string webUrl, Guid customerIdentifier, Guid publishId, DeploymentContextType deploymentContextType)
		{
			var model = new TransferContainerModel()
			{
				CustomerIdentifier = customerIdentifier,
				SolutionId = solutionId,
				WebUrl = webUrl,
				DeploymentContextType = deploymentContextType
			};

			// Publish data is loaded or created only for KSEE deployments with a non-empty publish
			// id; in every other case PublishData stays null. The UnitOfWork is opened only for
			// this call and disposed right after.
			if (Guid.Empty != publishId && deploymentContextType == DeploymentContextType.KSEE)
			{
				using (var unitOfWork = new UnitOfWork())
				{
					model.PublishData = unitOfWork.PublishDataRepository.EnureCreatePublishData(publishId);
				};
			}

			return model;
		}
	}
}
