/*
 * Extends the base paging parameters, which are the list id, query XML and optional start
 * position, with a value-provider configuration. Its type is fixed by the subclass. The
 * configuration may be null and can be replaced after construction.
 */
using System;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders.Parameters
{
    public abstract class GenericBatchListItemsParameters<T> : BatchListItemsParameters
        where T: ValueProviderConfigurationBase
    {
        T _valueProviderConfiguration;

        public GenericBatchListItemsParameters(Guid listId, string xml, ListItemCollectionPosition position = null,
            T configuration = null)
            : base(listId, xml, position)
        {
            // Stored as given, including null; nothing here checks it.
            ValueProviderConfiguration = configuration;
        }

        public T ValueProviderConfiguration
        {
            get => _valueProviderConfiguration;
            set => _valueProviderConfiguration = value;
        }
    }
}
