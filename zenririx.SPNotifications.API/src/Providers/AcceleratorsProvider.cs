/*
 * Reports which accelerator kinds are configured for one solution and site, and lists the targets
 * of a given kind. The constructor normalizes the web URL once and maps five accelerator names to
 * repositories of one UnitOfWork. Every query then asks the mapped repositories with the same
 * solution id and normalized URL. Dispose releases that UnitOfWork, so the provider must not be
 * used afterwards.
 */
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using System;
using System.Collections.Generic;
using WebGrease.Css.Extensions;

namespace zenririx.SPNotifications.API.Providers
{
	internal class AcceleratorsProvider : IDisposable
	{
		private readonly Guid solutionId;
		private readonly string webUrl;
		private readonly UnitOfWork unitOfWork;
		private readonly Dictionary<string, IRetrieveConfigurationBaseRepository> repositoriesMappings;
		private bool disposed = false;

		public AcceleratorsProvider(Guid solutionId, string webUrl)
		{
			this.solutionId = solutionId;
			// Normalized once here so that every repository query compares against the same URL
			// form.
			this.webUrl = SiteUrlNormalizer.NormalizeSiteUrl(webUrl, solutionId);
			this.unitOfWork = new UnitOfWork();
			repositoriesMappings = new Dictionary<string, IRetrieveConfigurationBaseRepository>
			{
				{"zenririxAggregation", unitOfWork.AggregationRepository},
				{"zenririxMetadataInheritance", unitOfWork.MetadataInheritanceRepository},
				{"zenririxCalculatedExpressions", unitOfWork.CalculatedExpressionRepository},
				{"zenririxScheduledActions", unitOfWork.ScheduledActionsRepository},
				{"zenririxTriggeredActions", unitOfWork.TriggeredActionsRepository},
			};
		}

		public List<string> GetUsedAccelerators()
		{
			var accelerators = new List<string>();

			// ForEach comes from the WebGrease extensions; names are added in the dictionary's
			// enumeration order.
			repositoriesMappings.ForEach(mapping =>
			{
				if (mapping.Value.IsConfiguredForSolutionAndWebUrl(solutionId, webUrl))
				{
					accelerators.Add(mapping.Key);
				}
			});

			return accelerators;
		}

		public bool HasAnyAccelerator()
		{
			var hasAccelerator = false;

			// Stops at the first repository that reports a configuration, so later repositories
			// are not queried.
			foreach (var mapping in repositoriesMappings)
			{
				if (mapping.Value.IsConfiguredForSolutionAndWebUrl(solutionId, webUrl))
				{
					hasAccelerator = true;
					break;
				}
			}

			return hasAccelerator;
		}

		public List<string> GetAcceleratorTargets(string acceleratorName)
		{
			var accelerators = new List<string>();

			// An unknown name yields an empty list rather than an exception. Matching is
			// case-sensitive because the dictionary uses the default string comparer.
			if (repositoriesMappings.ContainsKey(acceleratorName))
			{
				accelerators = repositoriesMappings[acceleratorName].GetTargetsBySolutionIdAndWebUrl(solutionId, webUrl);
			}

			return accelerators;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					unitOfWork.Dispose();
				}
			}
			// The flag is set after the check, so a repeated call does not dispose the unit of
			// work a second time.
			disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
