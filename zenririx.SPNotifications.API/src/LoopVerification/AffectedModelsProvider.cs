/*
 * Builds AffectedModel values for calculation configurations: one for the configuration now being
 * checked, and one for each other stored configuration of the same tenant and web. The constructor
 * opens a UnitOfWork and maps four calculation types to its repositories.
 * GetAffectedModelsExeptCurrent walks that map, loads configurations from each repository and
 * passes each one to the manager the factory returns for that repository's type. The instance owns
 * the UnitOfWork, so it must be disposed once the lookups are done.
 */
using zenririx.Common.ServiceData.BA;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using System;
using System.Collections.Generic;


namespace zenririx.SPNotifications.API.LoopVerification
{
	public class AffectedModelsProvider : IDisposable
	{
		private IRetrievableConfiguration _currentConfiguration;
		private CalculationType _currentCalculationType;
		private UnitOfWork UnitOfWork { get; }
		private AffectedModelManagersFactory affectedModelManagerFactory;
		private Dictionary<CalculationType, IRetrieveConfigurationBaseRepository> CalculationsRepos;

		public AffectedModelsProvider(IRetrievableConfiguration currentConfig, CalculationType currentCalculationType)
		{
			_currentConfiguration = currentConfig;
			_currentCalculationType = currentCalculationType;

			affectedModelManagerFactory = new AffectedModelManagersFactory();
			UnitOfWork = new UnitOfWork();

			// Only these four types are searched by GetAffectedModelsExeptCurrent; scheduled
			// actions, for example, are never included.
			CalculationsRepos = new Dictionary<CalculationType, IRetrieveConfigurationBaseRepository>()
			{
				{ CalculationType.Aggregation, UnitOfWork.AggregationRepository },
				{ CalculationType.CalculatedExpression, UnitOfWork.CalculatedExpressionRepository },
				{ CalculationType.MetadataInheritance, UnitOfWork.MetadataInheritanceRepository },
				{ CalculationType.TriggeredAction, UnitOfWork.TriggeredActionsRepository }
			};
		}

		public AffectedModel GetCurrentAffectedModel()
		{
			return affectedModelManagerFactory.GetCalculationModelManager(_currentCalculationType).GetAffectedModel(_currentConfiguration);
		}

		public List<AffectedModel> GetAffectedModelsExeptCurrent(object id)
		{
			var affectedModels = new List<AffectedModel>();

			foreach (var repo in CalculationsRepos)
			{
				// The given id, together with the current configuration's tenant and web URL,
				// selects which stored configurations come back. The result is dynamic, and the
				// inner foreach casts each element to IRetrievableConfiguration, so an element of
				// another type throws at run time.
				dynamic configurations = repo.Value.GetByWebUrlAndTenantIdExept(id, _currentConfiguration.TenantId, _currentConfiguration.WebUrl);

				var managerForCurrentRepo = affectedModelManagerFactory.GetCalculationModelManager(repo.Key);

				foreach (IRetrievableConfiguration configuration in configurations)
				{
					AffectedModel affectedModel = managerForCurrentRepo.GetAffectedModel(configuration);
					affectedModels.Add(affectedModel);
				}
			}

			return affectedModels;
		}

		/// <summary>
		/// As an explicit interface implementation, Dispose can be called only through an
		/// IDisposable reference, such as a using block.
		/// </summary>
		void IDisposable.Dispose()
		{
			UnitOfWork.Dispose();
		}
	}
}
