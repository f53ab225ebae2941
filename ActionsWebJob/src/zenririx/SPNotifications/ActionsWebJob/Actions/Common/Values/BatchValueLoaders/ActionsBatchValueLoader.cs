/*
 * Turns each batch of list items into BaseListValue rows. For every change log column it takes a
 * cached resolver, asks the item collection to include that column's field, and gathers the values
 * the resolvers produce. Lookup columns add an explicit query before resolving. A failure in one
 * column is logged and saved as a user error, and the other columns still contribute their values.
 */
using System;
using System.Collections.Generic;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders.Parameters;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;

using Microsoft.SharePoint.Client;
using zenririx.CSOM.Enums;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.CAML;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders
{
    public class ActionsBatchValueLoader : GenericBatchValueLoader<BaseListValue, CalculationBatchListItemsParameters>
    {
        /// <summary>
        /// Cached per field name for the lifetime of the loader, so later batches reuse the same
        /// resolvers. Two columns with the same field name share whichever resolver was created
        /// first.
        /// </summary>
        private Dictionary<string, IChangeColumnResolver> columnResolvers = new Dictionary<string, IChangeColumnResolver>();

        public ActionsBatchValueLoader(
            ClientContext context, 
            CalculationBatchListItemsParameters parameters, 
            ILogger logger) 
            : base(context, parameters, logger)
        {
        }

        private IChangeColumnResolver GetColumnResolver(
            CalculationBatchListItemsParameters configuration,
            ChangeLogColumn column,
            ValueProviderFactory factory)
        {
            IChangeColumnResolver resolver;
            if (!this.columnResolvers.TryGetValue(column.FieldName, out resolver))
            {
                resolver = factory.CreateValueProvider(configuration.ValueProviderConfiguration, column);
                this.columnResolvers[column.FieldName] = resolver;
            }

            return resolver;
        }

        protected override IEnumerable<BaseListValue> BuildValues(
            CalculationBatchListItemsParameters configuration, 
            ListItemCollection items,
            TelemetryInfo logInfo,
            int itemsProcessed)
        {
            var result = new List<BaseListValue>();

            // Without a value provider configuration, the batch yields no values.
            if (configuration.ValueProviderConfiguration == null)
            {
                return result;
            }

            var factory = new ValueProviderFactory();

            var valueConverters = new List<IChangeColumnResolver>();

            bool loadRelatedItems = false;

            configuration.ValueProviderConfiguration.ChangeLogColumns.ForEach(cl =>
            {
                var valueConverter = this.GetColumnResolver(configuration, cl, factory);
                valueConverters.Add(valueConverter);

                // Plain fields are added through IncludeAdditionalFields. Lookup and multi-lookup
                // fields are included explicitly and set the flag that forces a query.
                if (!cl.FieldType.Is(SPFieldType.Lookup) &&
                    !cl.FieldType.Is(SPFieldType.LookupMulti))
                {
                    items.IncludeAdditionalFields(cl.FieldName);
                }
                else
                {
                    items.Include(i => i[cl.FieldName]);

                    loadRelatedItems = true;
                }
            });

            if (loadRelatedItems)
            {
                // The query runs once per batch, and only when at least one lookup column is
                // present.
                this.context.ExecuteQueryRetry();
            }

            valueConverters.ForEach(valueConverter =>
            {
                // A resolver that throws contributes nothing, while the values already added and
                // later resolvers are kept, so the result can be partial.
                try
                {
                    result.AddRange(valueConverter.GetBaseListValues(items));
                }
                catch (Exception e)
                {
                    this.LogExeption(logInfo, e, valueConverter.Column, itemsProcessed);
                }
            });

            return result;
        }

        /// <summary>
        /// Adds the items-processed count and the column's change log ID, field name, type and
        /// related list URL to the telemetry. It then logs the exception and saves a user error
        /// through its own short-lived unit of work, which is separate from the caller's.
        /// </summary>
        private void LogExeption(TelemetryInfo info, Exception exception, ChangeLogColumn column, int itemsProcessed)
        {
            info.Metrics[zenririx.SPNotifications.Common.Logger.TelemetryProcessKeys.ItemsCount] = itemsProcessed;

            info.Properties[zenririx.SPNotifications.Common.Logger.TelemetryContextKeys.ChangeLogId] = column.ChangeLogId.ToString();;
            info.Properties[zenririx.SPNotifications.Common.Logger.TelemetryContextKeys.ChangeLogColumn] = column.FieldName;
            info.Properties[zenririx.SPNotifications.Common.Logger.TelemetryContextKeys.ChangeLogColumnFieldType] = column.FieldType;
            info.Properties[zenririx.SPNotifications.Common.Logger.TelemetryContextKeys.ChangeLogColumnListUrl] = column.RelatedListUrl;

            this.logger.LogExeption(exception, info);

            using (var unitOfWork = new UnitOfWork())
            {
                UserErrorWriter.SaveUserError(unitOfWork, exception.Message, info);
            }
        }
    }
}
