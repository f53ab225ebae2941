/*
 * Gathers the program's data-access repositories behind one object that owns a single database
 * context. Every property below creates its repository on first read and caches it, so callers can
 * reach any mix of repositories and each one shares the same tracked state. The usual order is to
 * create the unit of work, read the needed repository properties and make changes through them,
 * call Save to commit those changes, and then call Dispose to release the context. The only state
 * shared across members is the context and the cached repository fields, which nothing here ever
 * clears.
 */
using System;
using zenririx.SPNotifications.DataAccess.Repositories;
using zenririx.SPNotifications.DataAccess.Repositories.Aggregations;
using zenririx.SPNotifications.DataAccess.Repositories._3rdPartyAPI;
using zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values;
using zenririx.SPNotifications.DataAccess.Repositories.ListValues;
using zenririx.SPNotifications.DataAccess.Repositories.Metadata;
using zenririx.SPNotifications.DataAccess.Repositories.CalculatedExpressions;

using zenririx.SPNotifications.DataAccess.Repositories.TriggeringActions.ScheduledActions;
using zenririx.SPNotifications.DataAccess.Repositories.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Repositories.TriggeringActions.History;
using zenririx.SPNotifications.DataAccess.Repositories.Connectors;


namespace zenririx.SPNotifications.DataAccess
{
    /// <summary>
    /// Holds one NotificationsContext and hands every repository that same instance, so changes
    /// made through several repositories are tracked together and committed by a single Save call.
    /// Not thread-safe: the lazy getters have no locking and the context is shared.
    /// </summary>
    public partial class UnitOfWork : IDisposable
    {
        /// <summary>
        /// Created with the unit of work and released only by Dispose; every repository below
        /// borrows it, so none of them may dispose it or outlive this object.
        /// </summary>
        private readonly NotificationsContext context = new NotificationsContext();

        /// <summary>
        /// Backing fields for the repository properties, one per property. Each stays null until
        /// its property is first read, and no code in this class resets any of them, so once
        /// created a repository lives as long as the unit of work and keeps pointing at the same
        /// context, even after disposal.
        /// </summary>
        private AggregationsRepository aggregationRepository;
        private ActionsRepository actionsRepository;
        private WebHookActionDefinitionRepository webHookActionDefinitionRepository;
        private AggregationFunctionsRepository aggregationFunctionsRepository;
        private AggregationActionRepository aggregationActionsRepository;
        private LockRepository lockRepository;
        private ThirdPartyAPIKeysRepository _3rdPartyAPIKeysRepository;
        private StringValuesRepository stringValuesRepository;
        private NumberValesRepository numberValuesRepository;
        private DateTimeValuesRepository datetimeValuesRepository;
        private CountValuesRepository countValuesRepository;
        /// <summary>
        /// This field backs the ListValuesRepository property despite its own name, so a search for
        /// the property's name will not find its field.
        /// </summary>
        private ListValuesRepository metadataValuesRepository;
        private ChangeLogRepository changeLogRepository;
        private MetadataInheritanceRepository metadataInheritanceRepository;
        private MetadataActionsRepository metadataActionsRepository;
        private CalculatedExpressionRepository calculatedExpressionRepository;
        private CalculatedExpressionActionRepository calculatedExpressionActionRepository;
        private LookupListValuesRepository lookupValuesRepository;
        /// <summary>
        /// Backs the TransactionalLockRepository property; the field name is spelled as it stands
        /// here and must stay paired with that getter if either is renamed.
        /// </summary>
        private TransactionalLockRepository trnsactionalLockRepository;
        private UserErrorRepository userErrorRepository;

        /// <summary>
        /// Fields for the scheduled and triggered action repositories, set lazily the same way as
        /// the fields above.
        /// </summary>
        private ScheduledActionsRepository scheduledActionsRepository;
        private ScheduledActionExecutingConfigurationsRepository scheduledActionExecutingConfigurationsRepository;
        private TriggeredActionsRepository triggeredActionsRepository;
        private TriggeredActionActionsRepository triggeredActionActionsRepository;
        private TriggeredActionExecutingConfigurationsRepository triggeredActionExecutingConfigurationsRepository;

        /// <summary>
        /// Fields for the history log, version value, publish, connector, HTTP trigger and
        /// heartbeat repositories, also filled only by their getters.
        /// </summary>
        private TAHistoryLogsRepository taHistoryLogsRepository;
        private SAHistoryLogsRepository saHistoryLogsRepository;
        private ListItemVersionValuesRepository listItemVersionValuesRepository;
        private PublishDataRepository publishDataRepository;
        /// <summary>
        /// Backs the ConnectorSettings property, whose name, unlike the others, drops the
        /// Repository suffix of its type.
        /// </summary>
        private ConnectorSettingsRepository connectorSettings;
        private HttpTriggerActionsRepository httpTriggerActionsRepository;
        private TimerJobsHeartbeatRepository timerJobsHeartbeatRepository;


        /// <summary>
        /// Each getter builds its repository on first access and caches it, so repeated reads
        /// return the same instance and repositories never used are never constructed. All getters
        /// follow this pattern; a new repository should too, passing the shared context rather than
        /// a new one.
        /// </summary>
        public AggregationsRepository AggregationRepository
        {
            // Example: the first read finds aggregationRepository null, builds an
            // AggregationsRepository over context and stores it; a second read finds the field set
            // and returns that same object, so state held in the repository carries over between
            // calls.
            get
            {
                if (aggregationRepository == null) { aggregationRepository = new AggregationsRepository(context); }
                return aggregationRepository;
            }
        }
        public ThirdPartyAPIKeysRepository ThirdPartyAPIKeysRepository
        {
            get
            {
                // The ThirdPartyAPIKeysRepository property is backed by the field
                // _3rdPartyAPIKeysRepository; renaming either means updating both the check and
                // the assignment here.
                if (_3rdPartyAPIKeysRepository == null) { _3rdPartyAPIKeysRepository = new ThirdPartyAPIKeysRepository(context); }
                return _3rdPartyAPIKeysRepository;
            }
        }
        public ActionsRepository ActionsRepository
        {
            get
            {
                if (actionsRepository == null) { actionsRepository = new ActionsRepository(context); }
                return actionsRepository;
            }
        }
        public AggregationActionRepository AggregationActionsRepository
        {
            get
            {
                // The property is named AggregationActionsRepository while the type it returns is
                // AggregationActionRepository; callers use the property name.
                if (aggregationActionsRepository == null) { aggregationActionsRepository = new AggregationActionRepository(context); }
                return aggregationActionsRepository;
            }
        }
        public WebHookActionDefinitionRepository WebHookActionDefinitionRepository
        {
            get
            {
                if (webHookActionDefinitionRepository == null) { webHookActionDefinitionRepository = new WebHookActionDefinitionRepository(context); }
                return webHookActionDefinitionRepository;
            }
        }
        public AggregationFunctionsRepository AggregationFunctionsRepository
        {
            get
            {
                if (aggregationFunctionsRepository == null) { aggregationFunctionsRepository = new AggregationFunctionsRepository(context); }
                return aggregationFunctionsRepository;
            }
        }
        public StringValuesRepository StringValuesRepository
        {
            get
            {
                if (stringValuesRepository == null) { stringValuesRepository = new StringValuesRepository(context); }
                return stringValuesRepository;
            }
        }
        /// <summary>
        /// The property is NumberValuesRepository but its type and constructor are
        /// NumberValesRepository, spelled as declared; callers use the property name.
        /// </summary>
        public NumberValesRepository NumberValuesRepository
        {
            get
            {
                if (numberValuesRepository == null) { numberValuesRepository = new NumberValesRepository(context); }
                return numberValuesRepository;
            }
        }
        public DateTimeValuesRepository DateTimeValuesRepository
        {
            get
            {
                if (datetimeValuesRepository == null) { datetimeValuesRepository = new DateTimeValuesRepository(context); }
                return datetimeValuesRepository;
            }
        }
        public ListValuesRepository ListValuesRepository
        {
            get
            {
                // Uses metadataValuesRepository as its cache, so this is the only place that field
                // is assigned.
                if (metadataValuesRepository == null) { metadataValuesRepository = new ListValuesRepository(context); }
                return metadataValuesRepository;
            }
        }

        /// <summary>
        /// A separate instance from ListValuesRepository, but built over the same context, so
        /// changes made through both are committed together by one Save.
        /// </summary>
        public LookupListValuesRepository LookupListValuesRepository
        {
            get
            {
                if (lookupValuesRepository == null) { lookupValuesRepository = new LookupListValuesRepository(context); }
                return lookupValuesRepository;
            }
        }
        public CountValuesRepository CountValuesRepository
        {
            get
            {
                if (countValuesRepository == null) { countValuesRepository = new CountValuesRepository(context); }
                return countValuesRepository;
            }
        }
        public ChangeLogRepository ChangeLogRepository
        {
            get
            {
                if (changeLogRepository == null) { changeLogRepository = new ChangeLogRepository(context); }
                return changeLogRepository;
            }
        }
        public LockRepository LockRepository
        {
            get
            {
                // LockRepository and TransactionalLockRepository below are distinct cached
                // instances, each constructed on its own first read.
                if (lockRepository == null) { lockRepository = new LockRepository(context); }
                return lockRepository;
            }
        }
        public TransactionalLockRepository TransactionalLockRepository
        {
            get
            {
                if (trnsactionalLockRepository == null) { trnsactionalLockRepository = new TransactionalLockRepository(context); }
                return trnsactionalLockRepository;
            }
        }
        public MetadataInheritanceRepository MetadataInheritanceRepository
        {
            get
            {
                if (metadataInheritanceRepository == null) { metadataInheritanceRepository = new MetadataInheritanceRepository(context); }
                return metadataInheritanceRepository;
            }
        }
        public MetadataActionsRepository MetadataActionsRepository
        {
            get
            {
                if (metadataActionsRepository == null) { metadataActionsRepository = new MetadataActionsRepository(context); }
                return metadataActionsRepository;
            }
        }
        public CalculatedExpressionRepository CalculatedExpressionRepository
        {
            get
            {
                if (calculatedExpressionRepository == null) { calculatedExpressionRepository = new CalculatedExpressionRepository(context); }
                return calculatedExpressionRepository;
            }
        }
        public CalculatedExpressionActionRepository CalculatedExpressionActionRepository
        {
            get
            {
                if (calculatedExpressionActionRepository == null) { calculatedExpressionActionRepository = new CalculatedExpressionActionRepository(context); }
                return calculatedExpressionActionRepository;
            }
        }

        public UserErrorRepository UserErrorRepository
        {
            get
            {
                // Built on demand like the others, so a unit of work that never reads this
                // property never constructs one.
                if (userErrorRepository == null) { userErrorRepository = new UserErrorRepository(context); }
                return userErrorRepository;
            }
        }

        public ScheduledActionsRepository ScheduledActionsRepository
        {
            get
            {
                if (scheduledActionsRepository == null) { scheduledActionsRepository = new ScheduledActionsRepository(context); }
                return scheduledActionsRepository;
            }
        }
        public ScheduledActionExecutingConfigurationsRepository ScheduledActionExecutingConfigurationsRepository
        {
            get
            {
                // Follows the same null check then assign pattern; a repository created here sees
                // changes already tracked by the context through any other repository.
                if (scheduledActionExecutingConfigurationsRepository == null) { scheduledActionExecutingConfigurationsRepository = new ScheduledActionExecutingConfigurationsRepository(context); }
                return scheduledActionExecutingConfigurationsRepository;
            }
        }

        public TriggeredActionsRepository TriggeredActionsRepository
        {
            get
            {
                if (triggeredActionsRepository == null) { triggeredActionsRepository = new TriggeredActionsRepository(context); }
                return triggeredActionsRepository;
            }
        }
        public TriggeredActionActionsRepository TriggeredActionActionsRepository
        {
            get
            {
                // Distinct from TriggeredActionsRepository above, with its own field and its own
                // lazily built instance over the shared context.
                if (triggeredActionActionsRepository == null) { triggeredActionActionsRepository = new TriggeredActionActionsRepository(context); }
                return triggeredActionActionsRepository;
            }
        }

        public TriggeredActionExecutingConfigurationsRepository TriggeredActionExecutingConfigurationsRepository
        {
            get
            {
                if (triggeredActionExecutingConfigurationsRepository == null) { triggeredActionExecutingConfigurationsRepository = new TriggeredActionExecutingConfigurationsRepository(context); }
                return triggeredActionExecutingConfigurationsRepository;
            }
        }

        public TAHistoryLogsRepository TAHistoryLogsRepository
        {
            get
            {
                // The TA and SA history repositories are separate objects; reading one does not
                // create the other.
                if (taHistoryLogsRepository == null) { taHistoryLogsRepository = new TAHistoryLogsRepository(context); }
                return taHistoryLogsRepository;
            }
        }
        public SAHistoryLogsRepository SAHistoryLogsRepository
        {
            get
            {
                if (saHistoryLogsRepository == null) { saHistoryLogsRepository = new SAHistoryLogsRepository(context); }
                return saHistoryLogsRepository;
            }
        }
        public ListItemVersionValuesRepository ListItemVersionValuesRepository
        {
            get
            {
                if (listItemVersionValuesRepository == null) { listItemVersionValuesRepository = new ListItemVersionValuesRepository(context); }
                return listItemVersionValuesRepository;
            }
        }

        public PublishDataRepository PublishDataRepository
        {
            get
            {
                // Same lazy pattern; the repository receives the context, not a copy or a new one.
                if (publishDataRepository == null) { publishDataRepository = new PublishDataRepository(context); }
                return publishDataRepository;
            }
        }

        public ConnectorSettingsRepository ConnectorSettings
        {
            get
            {
                // Reached by callers as ConnectorSettings, not ConnectorSettingsRepository.
                if (connectorSettings == null) { connectorSettings = new ConnectorSettingsRepository(context); }
                return connectorSettings;
            }
        }

        public HttpTriggerActionsRepository HttpTriggerActionsRepository
        {
            get
            {
                if (httpTriggerActionsRepository == null) { httpTriggerActionsRepository = new HttpTriggerActionsRepository(context); }
                return httpTriggerActionsRepository;
            }
        }

        public TimerJobsHeartbeatRepository TimerJobsHeartbeatRepository
        {
            get
            {
                // The last of the lazy getters; a repository added after it should get a field
                // above and a getter in this same form.
                if (timerJobsHeartbeatRepository == null) { timerJobsHeartbeatRepository = new TimerJobsHeartbeatRepository(context); }
                return timerJobsHeartbeatRepository;
            }
        }
        /// <summary>
        /// Commits every pending change tracked by the shared context in one call. Writes done
        /// through raw SQL in the heartbeat repository run immediately and are not part of this
        /// commit.
        /// </summary>
        public void Save()
        {
            // Nothing here catches errors, so an exception from SaveChanges reaches the caller.
            // Save can be called more than once; each call commits what the context has tracked
            // since the previous commit.
            context.SaveChanges();
        }

        /// <summary>
        /// Written only by Dispose(bool) and read only there; no repository getter or Save checks
        /// it, so it does not stop use of the object after disposal.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Standard dispose pattern: the context is a managed object, so it is released only when
        /// disposing is true; a call from a finalizer would skip it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Guards against disposing the context twice when Dispose is called more than once.
            if (!this.disposed)
            {
                // When disposing is false only the flag is set below; the context is left alone.
                if (disposing)
                {
                    // Disposes the context that every cached repository holds, so all of them
                    // become unusable at once.
                    context.Dispose();
                }
            }
            // Set outside the guard, so the flag is true after any call even when disposing was
            // false.
            this.disposed = true;
        }

        /// <summary>
        /// Repository properties still return objects after this, but they hold a disposed context
        /// and any query through them will fail.
        /// </summary>
        public void Dispose()
        {
            // Passing true takes the branch that releases the context; a second call to Dispose
            // finds disposed already true and skips it.
            Dispose(true);
            // Tells the runtime no finalizer needs to run for this object.
            GC.SuppressFinalize(this);
        }
    }
}
