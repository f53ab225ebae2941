/*
 * Carries the inputs for evaluating a loop placeholder as plain settable properties with no
 * checks. These are custom normalizer types by name, the parent loop context, the loop data,
 * tenant and solution ids, and a web URL.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{
	using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext;
	using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders;
	using System;
	using System.Collections.Generic;

	public class LoopEvaluatePlaceholderModel
	{
		/// <summary>
		/// Maps names to Types. Nothing here creates instances or checks those types.
		/// </summary>
		public Dictionary<string, Type> CustomNormalizers
		{
			get;
			set;
		}

		public LoopParentExpressionContextData LoopParentExpressionContextData
		{
			get;
			set;
		}

		public LoopData LoopData
		{
			get;
			set;
		}

		public Guid TenantId
		{
			get;
			set;
		}

		public Guid SolutionId
		{
			get;
			set;
		}

		public string WebUrl
		{
			get;
			set;
		}

	}
}
