/*
 * Binds the list-item paging parameters to the plain value-provider configuration that carries
 * change-log columns, and adds no behaviour of its own.
 */
using System;
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders.Parameters
{
    public class CalculationBatchListItemsParameters : GenericBatchListItemsParameters<ValueProviderConfiguration>
    {
        public CalculationBatchListItemsParameters(Guid listId, string xml, ListItemCollectionPosition position = null,
            ValueProviderConfiguration configuration = null)
            : base(listId, xml, position, configuration)
        {
        }
    }
}
