/*
 * Reads the SharePoint change log of an aggregation's source list from the last stored change
 * token onward. It turns item changes into a ChangeLogConfiguration: added, updated, renamed and
 * moved-in items are queued as values, while deleted and moved-away items are marked for deletion.
 * Calling SaveChangeToken with that configuration stores the newest token, so the next ReadChanges
 * resumes after the changes already read. The constructor opens the client context for the
 * aggregation immediately.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.CAML;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;

internal sealed class ChangeLogProcessor
{
    private Aggregation aggregation;
    private ListDataProvider listDataProvider;
    private UnitOfWork unitOfWork;
    private readonly ILogger logger;

    internal ChangeLogProcessor(Aggregation aggregation, UnitOfWork unitOfWork, ILogger logger)
    {
        this.aggregation = aggregation;
        var context = new ClientContextProvider(aggregation, true).GetContext();
        listDataProvider = new ListDataProvider(context);
        this.unitOfWork = unitOfWork;
        this.logger = logger;
    }

    public ChangeLogConfiguration ReadChanges()
    {
        string lastChangeToken = aggregation.ChangeLog.LastChangeToken;
        var changes = listDataProvider.GetChanges(aggregation.SourceListId, CreateChangeQuery(lastChangeToken));
        var configuration = new ChangeLogConfiguration(CamlConfigurationFactory.BuildCamlConfiguration(aggregation, false));

        // Changes other than ChangeItem are skipped and do not advance the token.
        foreach (Change change in changes)
        {
            if (change is ChangeItem changeItem)
            {
                // Item changes of any other type add no value but still move the token forward
                // below.
                switch (changeItem.ChangeType)
                {
                    case ChangeType.Add:
                    case ChangeType.Update:
                    case ChangeType.Rename:
                    case ChangeType.MoveInto:
                        configuration.AddValue(changeItem.ItemId);
                        break;
                    case ChangeType.DeleteObject:
                    case ChangeType.MoveAway:
                        configuration.MarkForDelete(changeItem.ItemId);
                        break;
                }
                // The token is overwritten on each item change, so the configuration ends up
                // holding the token of the last item change read.
                configuration.ChangeToken = changeItem.ChangeToken.StringValue;
            }
        }

        return configuration;
    }

    private ChangeQuery CreateChangeQuery(string changeToken)
    {
        var tokenTrimmer = new ChangeTokenTrimmer(logger);
        // The constructor flags start off, so only item changes of the types listed are returned.
        return new ChangeQuery(false, false)
        {
            Item = true,
            Add = true,
            Update = true,
            DeleteObject = true,
            Move = true,
            Rename = true,
            ChangeTokenStart = tokenTrimmer.CreateChangeToken(changeToken)
        };
    }

    public void SaveChangeToken(ChangeLogConfiguration configuration)
    {
        // When no item change set a token, nothing is saved and the old token stays in place.
        if (!string.IsNullOrEmpty(configuration.ChangeToken))
        {
            aggregation.ChangeLog.LastChangeToken = configuration.ChangeToken;
            unitOfWork.ChangeLogRepository.Update(aggregation.ChangeLog);
            unitOfWork.Save();
        }
    }
}
