/*
 * Loads version values for a batch of list items as the per-item step of a generic batch loader.
 * It uses a ListItemVersionReader bound to the batch's change log. If reading fails, the error is
 * logged with the item id, the change log id and the list id. The result then stays an empty list,
 * and the exception does not propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders;
using zenririx.SPNotifications.DataAccess.Entities;

internal sealed class ListItemVersionLoader : GenericBatchValueLoader<ListItemVersionValue,
    ItemVersionBatchParameters>
{
    internal ListItemVersionLoader(ClientContext pContext
        , ItemVersionBatchParameters provider
        , ILogger logger) : base(pContext, provider, logger)
    {
    }

    protected override IEnumerable<ListItemVersionValue> BuildValues(ItemVersionBatchParameters provider,
        ListItemCollection items, TelemetryInfo logInfo, int itemId)
    {
        IEnumerable<ListItemVersionValue> value = new List<ListItemVersionValue>();
        ChangeLog changeLog = provider.ValueProviderConfiguration.ChangeLog;
        ListItemVersionReader processor = new ListItemVersionReader(this.context, changeLog);
        try
        {
            // The list starts empty, so on failure the caller receives no values rather than an
            // exception.
            value = value.Concat(processor.GetVersionValues(items));
        }
        catch (Exception exception)
        {
            this.LogException(logInfo, exception, changeLog, itemId);
        }

        return value;
    }

    private void LogException(TelemetryInfo logInfo, Exception ex, ChangeLog changeLog, int itemId)
    {
        // The numeric prefixes order the keys. The item id goes into metrics as a number, and the
        // two ids go into properties as strings.
        logInfo.Metrics["100-ProcessedItemIdInBatch"] = itemId;
        logInfo.Properties["101-ChangeLogIdForException"] = changeLog.Id.ToString();
        logInfo.Properties["102-ListIdForChangeLog"] = changeLog.ListId.ToString();
        this.logger.LogExeption(ex, logInfo);
    }
}
