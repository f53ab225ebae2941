/*
 * Defines the synchronous contract for a batch value loader. A subclass implements
 * GetAndProcessValues, and the settable ProcessItems action takes a ListItemCollection and returns
 * nothing, unlike the Task-returning async variant.
 */
using System;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;

namespace zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation
{
    public abstract class BaseBatchValueLoaderSync : BaseBatchValueLoader
    {
        public Action<ListItemCollection> ProcessItems { get; set; }

        protected BaseBatchValueLoaderSync(ClientContext context, BatchListItemsParameters parameters, ILogger logger) : base(context, parameters, logger)
        {
        }

        public abstract void GetAndProcessValues();
    }
}
