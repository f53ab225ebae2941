namespace zenririx.SPNotifications.DataAccess
{
    using System.Data.Entity;
    using System.Data.SqlClient;
    using System.IO;
    using System.Reflection;
    using EntityFramework.DynamicFilters;
    using zenririx.SPNotifications.DataAccess.Entities;
    using zenririx.SPNotifications.DataAccess.Entities._3rdPartyAPI;
    using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
    using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
    using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
    using zenririx.SPNotifications.DataAccess.Entities.Connectors;
    using zenririx.SPNotifications.DataAccess.Entities.History;
    using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
    using zenririx.SPNotifications.DataAccess.Entities.TimerJobsHeartbeat;
    using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
    using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
    using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.HttpTrigger;
    using zenririx.SPNotifications.DataAccess.Migrations;


    /// <summary>
    /// Context of the zenririx.SPNotifications database.
    /// </summary>
    public class NotificationsContext : DbContext
    {
        /// <summary>
        /// It creates the context of the zenririx.SPNotifications database.
        /// </summary>
        public NotificationsContext() : this(false)
        {
        }

        /// <summary>
        /// It creates the context of the zenririx.SPNotifications database.
        /// </summary>
        public NotificationsContext(bool enableColumnEncryption)
            : this("DefaultConnection")
        {
            // Takes the folder of the running assembly so a connection string using the
            // DataDirectory placeholder resolves next to the binaries.
            var strAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Set before the context first opens a connection, because the placeholder is read
            // when the connection is opened.
            System.AppDomain.CurrentDomain.SetData("DataDirectory", strAppPath);
            if (enableColumnEncryption)
            {
                var builder = new SqlConnectionStringBuilder(Database.Connection.ConnectionString)
                {
                    ColumnEncryptionSetting = SqlConnectionColumnEncryptionSetting.Enabled
                };
                Database.Connection.ConnectionString = builder.ConnectionString;
            }
            // The initializer runs on first use of the context and applies pending migrations from
            // Configuration. Only this constructor path registers it; contexts built with a
            // connection string alone do not.
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<NotificationsContext, Configuration>());

        }

        /// <inheritdoc />
        public NotificationsContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }

        /// <summary>
        /// All the string aggregation values storage in the database.
        /// </summary>
        public DbSet<StringValue> StringValues { get; set; }

        /// <summary>
        /// All the number aggregation values storage in the database.
        /// </summary>
        public DbSet<NumberValue> NumberValues { get; set; }

        /// <summary>
        /// All the datetime aggregation values storage in the database.
        /// </summary>
        public DbSet<DateTimeValue> DateTimeValues { get; set; }

        /// <summary>
        /// All the count aggregation values storage in the database.
        /// </summary>
        public DbSet<CountValue> CountValues { get; set; }

        /// <summary>
        /// All the aggregation functions storage in the database.
        /// </summary>
        public DbSet<AggregationFunction> AggregationFunctions { get; set; }

        /// <summary>
        /// All the aggregations calculation storage in the database.
        /// </summary>
        public DbSet<Aggregation> Aggregations { get; set; }

        /// <summary>
        /// All the WebHookActionDefinitions storage in the database.
        /// </summary>
        public DbSet<WebHookActionDefinition> WebHookActionDefinitions { get; set; }

        /// <summary>
        /// All the notification actions storage in the database.
        /// </summary>
        public DbSet<Action> Actions { get; set; }

        /// <summary>
        /// All the change logs of lists of sites storage in the database.
        /// </summary>
        public DbSet<ChangeLog> ChangeLog { get; set; }

        /// <summary>
        /// All the lock rules storage in the database.
        /// </summary>
        public DbSet<Lock> Lock { get; set; }

        /// <summary>
        /// All the aggregation actions storage in the database.
        /// </summary>
        public DbSet<AggregationAction> AggregationActions { get; set; }

        /// <summary>
        /// All the MetadataInheritance storage in the database.
        /// </summary>
        public DbSet<MetadataInheritance> MetadataInheritances { get; set; }

        /// <summary>
        /// All the MetadataInheritance storage in the database.
        /// </summary>
        public DbSet<MetadataInheritanceAction> MetadataInheritanceActions { get; set; }

        /// <summary>
        /// All the list values storage in the database.
        /// </summary>
        public DbSet<ListValue> ListValues { get; set; }

        /// <summary>
        /// All the lookup lists values storage in the database.
        /// </summary>
        public DbSet<LookupListValue> LookupListValues { get; set; }

        /// <summary>
        /// All the transaction locks storage in the database.
        /// </summary>
        public DbSet<TransactionalLock> TransactionLocks { get; set; }

        /// <summary>
        /// All the change log column reference storage in the database.
        /// </summary>
        public DbSet<ChangeLogColumnReference> ChangeLogColumnReferences { get; set; }

        /// <summary>
        /// All the change log column storage in the database.
        /// </summary>
        public DbSet<ChangeLogColumn> ChangeLogColumns { get; set; }

        /// <summary>
        /// All the calculated expressions storage in the database.
        /// </summary>
        public DbSet<CalculatedExpression> CalculatedExpressions { get; set; }

        /// <summary>
        /// All the calculated expressions actions storage in the database.
        /// </summary>
        public DbSet<CalculatedExpressionAction> CalculatedExpressionActions { get; set; }

        /// <summary>
        /// All the user errors storage in the database.
        /// </summary>
        public DbSet<UserError> UserErrors { get; set; }

        /// <summary>
        /// All the time based notification actions storage in the database.
        /// </summary>
        public DbSet<ScheduledAction> ScheduledActions { get; set; }

        /// <summary>
        /// All the time based actions executing configurations storage in the database.
        /// </summary>
        public DbSet<ScheduledActionExecutingConfigurations> ScheduledActionExecutingConfigurations { get; set; }

        /// <summary>
        /// All the triggered actions storage in the database.
        /// </summary>
        public DbSet<TriggeredAction> TriggeredActions { get; set; }

        /// <summary>
        /// All the triggered actions due to thresholds storage in the database.
        /// </summary>
        public DbSet<TriggeredActionAction> TriggeredActionAction { get; set; }

        /// <summary>
        /// All the triggered actions executing configurations storage in the database.
        /// </summary>
        public DbSet<TriggeredActionExecutingConfigurations> TriggeredActionExecutingConfigurations { get; set; }

        /// <summary>
        /// All the ListItemVersionValue storage in the database.
        /// </summary>
        public DbSet<ListItemVersionValue> ListItemVersionValue { get; set; }

        /// <summary>
        /// All third party API keys storage in the database.
        /// </summary>
        public DbSet<ThirdPartyAPIKey> ThirdPartyAPIKeys { get; set; }

        /// <summary>
        /// All the TA history logs storage in the database.
        /// </summary>
        public DbSet<TAHistoryLog> TAHistoryLogs { get; set; }

        /// <summary>
        /// All the SA history logs storage in the database.
        /// </summary>
        public DbSet<SAHistoryLog> SAHistoryLogs { get; set; }

        /// <summary>
        /// All the connector settings storage in the database.
        /// </summary>
        public DbSet<ConnectorSettings> ConnectorSettings { get; set; }
        /// <summary>
        /// All the HTTP trigger actions storage in the database.
        /// </summary>
        public DbSet<HttpTriggerAction> HttpTriggerActions { get; set; }

        /// <summary>
        /// All the timer jobs heartbeat storage in the database.
        /// </summary>
        public DbSet<TimerJobsHeartbeat> WebJobHeartbeat { get; set; }

        /// <summary>
        /// It configures the database.
        /// </summary>
        /// <param name="modelBuilder"></param>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Base configuration runs first so the mappings below are added on top of it.
            base.OnModelCreating(modelBuilder);
            // Many-to-many between actions and locks, so one lock rule can apply to several
            // actions and one action can have several locks.
            modelBuilder.Entity<Action>() // Table name: Actions
                .HasMany(x => x.Locks)
                .WithMany(x => x.Actions)
                .Map(x =>
                {
                    // Explicit join table name, so a change in entity or property names does not
                    // rename the table.
                    x.ToTable("ActionsLocks");
                    x.MapLeftKey("ActionId"); // The column of the join table with the Actions table
                    x.MapRightKey("LockId"); // The column of the join table with the Locks table
                });


            // Links each calculated expression to the change log column references it depends on,
            // through its own join table.
            modelBuilder.Entity<CalculatedExpression>()
                .HasMany<ChangeLogColumnReference>(e => e.ChangeLogColumnRefs)
                .WithMany(c => c.CalculatedExpressions)
                .Map(x =>
                {
                    // Left key points to the calculated expression and right key to the column
                    // reference; swapping them would break existing data in the table.
                    x.MapLeftKey("CalculatedExpressionRefId");
                    x.MapRightKey("ChangeLogColumnReferenceRefId");
                    x.ToTable("CEChangeLogColumnReferences");
                });

            // Global filter on every ISoftDelete entity: queries return only rows whose IsDeleted
            // is false. Removing it makes soft-deleted rows appear again everywhere.
            modelBuilder.Filter("IsDeleted", (ISoftDelete d) => d.IsDeleted, false);

            // The table name starts with a digit, so it is set here and not taken from the class
            // name.
            modelBuilder.Entity<ThirdPartyAPIKey>()
                .ToTable("3rdPartyAPIKeys");

            // Optional parent: ParentActionId may be null, so a configuration can exist without a
            // parent action.
            modelBuilder.Entity<TriggeredActionExecutingConfigurations>()
                .HasOptional(b => b.ParentAction)
                .WithMany(b => b.ParentActions)
                .HasForeignKey(b => b.ParentActionId)
                ;

            // Same optional parent mapping as for triggered configurations, kept separate because
            // the two entity types are separate.
            modelBuilder.Entity<ScheduledActionExecutingConfigurations>()
                .HasOptional(b => b.ParentAction)
                .WithMany(b => b.ParentActions)
                .HasForeignKey(b => b.ParentActionId)
                ;

            // Composite key: one heartbeat row per pair of instance and job type, so each instance
            // records each job type once and later writes update that row.
            modelBuilder.Entity<TimerJobsHeartbeat>().HasKey(h => new { h.InstanceId, h.JobType });
        }
    }
}
