/*
 * Defines the Entity Framework code-first context for the notifications data, with one set for
 * each stored entity type and model rules that name join tables, key columns and table names that
 * the conventions would not choose. The parameterless constructor points the DataDirectory
 * substitution at the assembly's folder and registers an initializer that migrates the database to
 * the latest migration on first use, then connects through the name or connection string
 * DefaultConnection. The string constructor skips both of those steps. A global soft-delete filter
 * hides rows flagged as deleted from queries on entities that implement ISoftDelete.
 */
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
using System;
using System.Data.Entity;
using System.IO;
using System.Reflection;

namespace zenririx.SPNotifications.DataAccess
{
    public class NotificationsContext : DbContext
    {
        public NotificationsContext()
            : this(false)
        {
        }

        public NotificationsContext(bool chainConnectionNecessary)
            : this("DefaultConnection")
        {
            string fileDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Connection strings that use the |DataDirectory| placeholder then resolve to the
            // folder of this assembly; the value is stored for the whole AppDomain and is set
            // again on every construction.
            AppDomain.CurrentDomain.SetData("DataDirectory", fileDirectory);

            // for code first version
            Database.SetInitializer<NotificationsContext>(new MigrateDatabaseToLatestVersion<NotificationsContext, Migrations.Configuration>());
        }

        /// <summary>
        /// Passes the name or connection string straight to DbContext, and does not itself set
        /// DataDirectory or register the migration initializer.
        /// </summary>
        public NotificationsContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }

        public DbSet<StringValue> StringValues { get; set; }
        public DbSet<NumberValue> NumberValues { get; set; }
        public DbSet<DateTimeValue> DateTimeValues { get; set; }
        public DbSet<CountValue> CountValues { get; set; }
        public DbSet<AggregationFunction> AggregationFunctions { get; set; }
        public DbSet<Aggregation> Aggregations { get; set; }
        public DbSet<WebHookActionDefinition> WebHookActionDefinitions { get; set; }
        public DbSet<Entities.Action> Actions { get; set; }
        public DbSet<ChangeLog> ChangeLog { get; set; }
        public DbSet<Lock> Lock { get; set; }
        public DbSet<AggregationAction> AggregationActions { get; set; }

        public DbSet<MetadataInheritance> MetadataInheritances { get; set; }
        public DbSet<MetadataInheritanceAction> MetadataInheritanceActions { get; set; }
        public DbSet<ListValue> ListValues { get; set; }
        public DbSet<LookupListValue> LookupListValues { get; set; }

        public DbSet<TransactionalLock> TransactionLocks { get; set; }

        public DbSet<ChangeLogColumnReference> ChangeLogColumnReferences { get; set; }
        public DbSet<ChangeLogColumn> ChangeLogColumns { get; set; }
        public DbSet<CalculatedExpression> CalculatedExpressions { get; set; }
        public DbSet<Entities.CalculatedExpression.CalculatedExpressionAction> CalculatedExpressionActions { get; set; }

        public DbSet<UserError> UserErrors { get; set; }

        public DbSet<ScheduledAction> ScheduledActions { get; set; }
        public DbSet<ScheduledActionExecutingConfigurations> ScheduledActionExecutingConfigurations { get; set; }

        public DbSet<TriggeredAction> TriggeredActions { get; set; }
        public DbSet<TriggeredActionAction> TriggeredActionAction { get; set; }
        public DbSet<TriggeredActionExecutingConfigurations> TriggeredActionExecutingConfigurations { get; set; }

        public DbSet<ListItemVersionValue> ListItemVersionValue { get; set; }

        public DbSet<ThirdPartyAPIKey> ThirdPartyAPIKeys { get; set; }
        public DbSet<TAHistoryLog> TAHistoryLogs { get; set; }
        public DbSet<SAHistoryLog> SAHistoryLogs { get; set; }

        public DbSet<ConnectorSettings> ConnectorSettings { get; set; }

        public DbSet<HttpTriggerAction> HttpTriggerActions { get; set; }

        public DbSet<TimerJobsHeartbeat> WebJobHeartbeat { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // Stores the many-to-many link between actions and locks in the ActionsLocks join
            // table, with ActionId pointing to the action and LockId to the lock; renaming these
            // changes the schema that the migrations expect.
            modelBuilder.Entity<Entities.Action>()
                .HasMany(x => x.Locks)
                .WithMany(x => x.Actions)
                .Map(x =>
                {
                    x.ToTable("ActionsLocks");
                    x.MapLeftKey("ActionId");
                    x.MapRightKey("LockId");
                });

            // Uses the same pattern for calculated expressions and change-log column references,
            // with the CEChangeLogColumnReferences join table.
            modelBuilder.Entity<CalculatedExpression>()
                .HasMany(e => e.ChangeLogColumnRefs)
                .WithMany(c => c.CalculatedExpressions)
                .Map(x =>
                {
                    x.MapLeftKey("CalculatedExpressionRefId");
                    x.MapRightKey("ChangeLogColumnReferenceRefId");
                    x.ToTable("CEChangeLogColumnReferences");
                });

            // Configure filters of ISoftDeleteable entities.
            modelBuilder.Filter("IsDeleted", (ISoftDelete d) => d.IsDeleted, false);

            // Overrides the default table name with one that starts with a digit, which no C# type
            // name could produce by convention.
            modelBuilder.Entity<ThirdPartyAPIKey>().ToTable("3rdPartyAPIKeys");

            // ParentAction is optional, so a configuration may exist without a parent;
            // ParentActionId carries the link, and the parent's ParentActions collection is the
            // inverse side.
            modelBuilder.Entity<TriggeredActionExecutingConfigurations>()
                .HasOptional(b => b.ParentAction)
                .WithMany(b => b.ParentActions)
                .HasForeignKey(b => b.ParentActionId);

            // Gives scheduled-action configurations the same optional parent link.
            modelBuilder.Entity<ScheduledActionExecutingConfigurations>()
                .HasOptional(b => b.ParentAction)
                .WithMany(b => b.ParentActions)
                .HasForeignKey(b => b.ParentActionId);

            // The heartbeat key is composite, so each instance has at most one row per job type.
            modelBuilder.Entity<TimerJobsHeartbeat>().HasKey(h => new { h.InstanceId, h.JobType });
        }
    }
}
