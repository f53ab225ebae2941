/*
 * Defines the base for managers that consume each loaded page of list items together with their
 * computed values. It also defines the settings object passed to them. Subclasses implement
 * Process. The base holds the client context, unit of work and logger, plus a CanProcess flag and
 * a count callback that nothing here sets or invokes.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Calculating;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using System;
using System.Collections.Generic;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders.ItemsProcessingManagers
{
    public abstract class ItemsProcessingBaseManager
    {
        private ClientContext _context;
        private UnitOfWork _unitOfWork;
        /// <summary>
        /// Only stored here; any meaning comes from subclasses or callers.
        /// </summary>
        private bool _canProcess;
        protected readonly ILogger Logger;

        /// <summary>
        /// A public field, so callers can assign or chain handlers directly; nothing in this class
        /// invokes it.
        /// </summary>
        public Action<int> NotifyCountOfProcessedItems;

        protected ItemsProcessingBaseManager(UnitOfWork unitOfWork, ClientContext context, ILogger logger)
        {
            Logger = logger;
            Context = context;
            UnitOfWork = unitOfWork;
        }

        protected ClientContext Context
        {
            get => _context;
            set => _context = value;
        }

        protected UnitOfWork UnitOfWork
        {
            get => _unitOfWork;
            set => _unitOfWork = value;
        }

        public bool CanProcess
        {
            get => _canProcess;
            set => _canProcess = value;
        }

        /// <summary>
        /// Called per page with the raw items and the values built from them; the configuration
        /// supplies the change log, column items and logger.
        /// </summary>
        public abstract void Process(ItemsProcessingConfiguration configuration,
            ListItemCollection listItems, IEnumerable<BaseListValue> values);
    }

    /// <summary>
    /// A plain holder with no defaults; every property starts null until a caller assigns it.
    /// </summary>
    public class ItemsProcessingConfiguration
    {
        private ChangeLog _changeLog;
        private List<InitActionColumnProcessingItem> _items;
        private ILogger _logger;

        public ItemsProcessingConfiguration()
        {
        }

        public ChangeLog ChangeLog
        {
            get => _changeLog;
            set => _changeLog = value;
        }

        public List<InitActionColumnProcessingItem> Items
        {
            get => _items;
            set => _items = value;
        }

        public ILogger Logger
        {
            get => _logger;
            set => _logger = value;
        }
    }
}
