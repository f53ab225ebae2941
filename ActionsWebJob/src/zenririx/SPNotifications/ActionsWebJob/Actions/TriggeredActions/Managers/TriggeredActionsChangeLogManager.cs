/*
 * Reads a SharePoint list's changes starting from the stored change token and turns item changes
 * into a configuration of items to process or delete. A ChangeQuery for item add, update and
 * delete events is built from that token and run once through ListDataProvider. The resulting
 * collection is cached for the manager's lifetime. ProcessChangeItems walks the collection,
 * records each item change in the configuration and keeps the token of the last item change, which
 * SaveLastChanges later writes back to the change log.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.CamlQuery.Managers;
using zenririx.SPApps.Common.CamlQuery.Models;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.CAML;
using zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.CAML;
using zenririx.SPNotifications.Common.Database;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using System;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.Managers
{
    /// <summary>
    /// Generic manager for handling change log processing for triggered actions.
    /// </summary>
    public class TriggeredActionsChangeLogManager : GenericChangeLogManager<TriggeredActionsChangeLogConfiguration>
    {
        /// <summary>
        /// Filled on the first GetChanges call and reused after that, so later calls with a
        /// different context do not query again.
        /// </summary>
        private ChangeCollection _changes;

        /// <summary>
        /// Stays null until ProcessChangeItems meets a ChangeItem; while it is null or empty,
        /// SaveLastChanges writes nothing.
        /// </summary>
        private string _changeToken;

        /// <summary>
        /// Forwarded to every change-log configuration this manager creates.
        /// </summary>
        private bool _shouldProcessFolders;

        public TriggeredActionsChangeLogManager (ChangeLog changeLog, string webUrl, UnitOfWork unitOfWork,
                                                ILogger logger, bool shouldProcessFolders) : base(changeLog, webUrl, unitOfWork, logger)
        {
            _shouldProcessFolders = shouldProcessFolders;
        }

        protected ChangeCollection GetChanges(ClientContext context)
        {
            if (_changes != null) return _changes;

            var listDataProvider = new ListDataProvider(context);
            var lastChangeToken  = changeLog.LastChangeToken;

            // The query starts from the change log's stored token, not from _changeToken, so
            // repeated runs within one manager begin at the same point.
            _changes = listDataProvider.GetChanges(changeLog.ListId, GetChangeQuery(lastChangeToken));

            return _changes;
        }

        protected override TriggeredActionsChangeLogConfiguration GetChangeLogConfiguration(CamlConfigurationModel camlConfigurationModel)
        {
            return new TriggeredActionsChangeLogConfiguration(camlConfigurationModel, _shouldProcessFolders);
        }

        protected override ChangeQuery GetChangeQuery(string changeTokenStartValue)
        {
            var lastChangeTokenValueTreaterProvider = new ChangeTokenTrimmer(Logger);
            // The false, false constructor starts with every change type and object type off; only
            // item adds, updates and deletes are switched back on.
            return new ChangeQuery(false, false)
            {
                Item = true,
                Add = true,
                Update = true,
                DeleteObject = true,
                ChangeTokenStart = lastChangeTokenValueTreaterProvider.CreateChangeToken(changeTokenStartValue)
            };
        }
            /// <summary>
            /// Retrieve the current configuration of the ChangeLog, this method should be used for batching the
            /// items that exists previosly to the ActionExecutingConfig creation.
            /// </summary>
            /// <param name="actionConfiguration">The action configuration to use when establishing the client context</param>
            /// <returns>The current ChangeLog configuration with the changes that existed before the ActionExecutingConfig creation</returns>
        public override TriggeredActionsChangeLogConfiguration GetCurrentConfiguration(BaseActionConfiguration actionConfiguration)
        {
            var clientContextProvider = new ClientContextProvider(actionConfiguration.GetConfiguration(), true);
            // An empty CAML model means the configuration is built only from the change items
            // added below.
            var camlConfigurationModel = new CamlConfigurationModel { Caml = string.Empty };
            var currentChangeLogConfiguration = GetChangeLogConfiguration(camlConfigurationModel);
            // The context is disposed after processing, but the changes cached in _changes remain
            // available.
            using (var executionContext = clientContextProvider.GetContext())
            {
                ProcessChangeItems(executionContext, currentChangeLogConfiguration);
            }

            return currentChangeLogConfiguration;
        }

        /// <summary>
        /// Process the changes retrieved with the <see cref="GetChanges(ClientContext)"/> method and get the information necessary for later processing.
        /// </summary>
        /// <param name="context">The client context used to retrieve the changes</param>
        /// <param name="configuration">The configuration associate with the change log manager</param>
        protected override void ProcessChangeItems(ClientContext context, TriggeredActionsChangeLogConfiguration configuration)
        {
            foreach (var change in GetChanges(context))
            {
                ChangeItem changeItem = change as ChangeItem;
                if (changeItem != null)
                {
                    // Change types other than these three add nothing to the configuration, but
                    // they still move the token forward below.
                    switch (change.ChangeType)
                    {
                        case ChangeType.Add:
                            configuration.AddItemToProcess(changeItem.ItemId, ChangeType.Add);
                            break;
                        case ChangeType.Update:
                            configuration.AddItemToProcess(changeItem.ItemId, ChangeType.Update);
                            break;
                        case ChangeType.DeleteObject:
                            configuration.MarkForDelete(changeItem.ItemId);
                            break;
                    }
                    // This runs after every ChangeItem, so the value ends as the token of the last
                    // item change in the collection and is shared with the configuration.
                    configuration.ChangeToken = _changeToken = changeItem.ChangeToken.StringValue;
                }
            }
        }

        public void SaveLastChanges()
        {
            // When no item changes were processed, the stored change log keeps its previous token.
            if (!String.IsNullOrEmpty(_changeToken))
                UpdateChangeLog(new ChangeLogConfiguration(new zenririx.SPApps.Common.CamlQuery.Models.CamlConfigurationModel()) { ChangeToken =_changeToken });
        }

        public void SetLogger(ILogger logger)
        {
            // GetChangeQuery reads Logger each time it is called, so later token trimming uses the
            // new logger.
            Logger = logger;
        }
    }
}
