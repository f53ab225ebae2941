/*
 * Defines the asynchronous contract for a batch value loader. A subclass implements
 * GetAndProcessValuesAsync, and the settable ProcessItems callback takes a ListItemCollection and
 * returns a Task.
 */
using System;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;

namespace zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation
{
    public abstract class BaseBatchValueLoaderAsync : BaseBatchValueLoader
    {
        public Func<ListItemCollection, Task> ProcessItems { get; set; }

        protected BaseBatchValueLoaderAsync(ClientContext context, BatchListItemsParameters parameters, ILogger logger) : base(context, parameters, logger)
        {
        }

        public abstract Task GetAndProcessValuesAsync();
    }
}
