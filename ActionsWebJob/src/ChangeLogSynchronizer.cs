/*
 * Turns the SharePoint change log of an aggregation's source list into a ChangeLogConfiguration.
 * It reads item-level changes recorded after the aggregation's stored change token. Each changed
 * item id is sorted into values to re-read or ids to delete, and the token of the last processed
 * item change is kept. SaveChangeToken then persists that token through the unit of work. It
 * should run after the caller has handled the configuration, so the next
 * BuildChangeLogConfiguration starts where this one ended.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.CAML;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using System;

#region Implementations

internal sealed partial class ChangeLogSynchronizer
{
    private readonly Aggregation _aggregationToProcess;
    private readonly ListDataProvider _sourceDataProvider;
    private readonly UnitOfWork _unitOfWork;

    private readonly ILogger _logger;

    internal ChangeLogSynchronizer(Aggregation aggregation, UnitOfWork unitOfWork, ILogger logger)
    {
        _aggregationToProcess = aggregation;
        _sourceDataProvider = new ListDataProvider(new ClientContextProvider(aggregation, true).GetContext());
        _unitOfWork = unitOfWork;

        _logger = logger;
    }

    public ChangeLogConfiguration BuildChangeLogConfiguration()
    {
        // Prepare change query
        string lastChangeToken = this._aggregationToProcess.ChangeLog.LastChangeToken;
        // The stored token is passed through ChangeTokenTrimmer before it becomes the query's
        // start point, so only changes after it are returned.
        ChangeCollection sourceListChanges = this._sourceDataProvider.GetChanges(_aggregationToProcess.SourceListId, 
            GetChangeItemQuery(lastChangeToken));            

        // Create result
        ChangeLogConfiguration changeLogConfiguration = new ChangeLogConfiguration(CamlConfigurationFactory.BuildCamlConfiguration(this._aggregationToProcess, false));

        // Iterate processes changes
        foreach (Change sourceListChange in sourceListChanges)
        {
            // Changes that are not item changes are skipped entirely and do not advance the token.
            ChangeItem sourceListItemChange = sourceListChange as ChangeItem;
            if (sourceListItemChange == null) continue;
            
            switch (sourceListItemChange.ChangeType)
            {
                // Adds, updates, renames and moves into the list all mean the item's current data
                // must be read again.
                case ChangeType.Add:
                case ChangeType.Update:
                case ChangeType.Rename:
                case ChangeType.MoveInto:
                    changeLogConfiguration.AddValue(sourceListItemChange.ItemId);
                    break;

                // Deletions and moves out of the list mean the item must be removed from the
                // aggregation.
                case ChangeType.DeleteObject:
                case ChangeType.MoveAway:
                    changeLogConfiguration.MarkForDelete(sourceListItemChange.ItemId);
                    break;
            }

            // This runs for every item change, including types not matched above, so after the
            // loop the token is that of the last item change. If there are no item changes, this
            // loop never sets it.
            changeLogConfiguration.ChangeToken = sourceListItemChange.ChangeToken.StringValue;                
        }

        return changeLogConfiguration;
    }

    private ChangeQuery GetChangeItemQuery(string lastChangeToken)
    {
        ChangeTokenTrimmer changeTokenTrimmer = new ChangeTokenTrimmer(this._logger);
        // ChangeQuery(false, false) starts with every change and object type switched off; only
        // item adds, updates, deletes, moves and renames are switched on here.
        return new ChangeQuery(false, false)
        {
            Item = true,
            Add = true,
            Update = true,
            DeleteObject = true,
            Move = true,
            Rename = true,
            ChangeTokenStart = changeTokenTrimmer.TrimChangeToken(lastChangeToken)
        };
    }

    public void SaveChangeToken(ChangeLogConfiguration changeLogConfiguration)
    {
        // An empty token leaves the stored token and the unit of work untouched. Otherwise the new
        // token is written to the change log and saved at once.
        if (!String.IsNullOrEmpty(changeLogConfiguration.ChangeToken))
        {
            this._aggregationToProcess.ChangeLog.LastChangeToken = changeLogConfiguration.ChangeToken;
            this._unitOfWork.ChangeLogRepository.Update(this._aggregationToProcess.ChangeLog);
            this._unitOfWork.Save();
        }
    }
}

#endregion
