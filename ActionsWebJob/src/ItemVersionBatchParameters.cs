/*
 * Batch parameters for loading list items with item-version value provider settings.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders.Parameters;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;
using System;

internal sealed class ItemVersionBatchParameters : GenericBatchListItemsParameters<ItemVersionValueProviderConfiguration>
{
    /// <summary>
    /// Position and configuration default to null and are passed to the base unchanged along with
    /// the list id and web URL.
    /// </summary>
    internal ItemVersionBatchParameters(Guid listId, string webUrl, ListItemCollectionPosition position = null, ItemVersionValueProviderConfiguration configuration = null) : base(listId, webUrl, position, configuration)
    {
    }
}
