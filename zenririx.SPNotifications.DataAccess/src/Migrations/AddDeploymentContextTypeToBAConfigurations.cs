/*
 * Adds a required integer DeploymentContextType column to the aggregation, calculated expression,
 * metadata inheritance, scheduled action and triggered action tables, and drops all five on
 * rollback.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddDeploymentContextTypeToBAConfigurations : DbMigration
    {
        public override void Up()
        {
            // Existing rows receive 0, since EF's SQL Server generator supplies a zero default for
            // non-nullable columns added without one.
            AddColumn("dbo.Aggregations", "DeploymentContextType", c => c.Int(nullable: false));
            AddColumn("dbo.CalculatedExpressions", "DeploymentContextType", c => c.Int(nullable: false));
            AddColumn("dbo.MetadataInheritances", "DeploymentContextType", c => c.Int(nullable: false));
            AddColumn("dbo.ScheduledActions", "DeploymentContextType", c => c.Int(nullable: false));
            AddColumn("dbo.TriggeredActions", "DeploymentContextType", c => c.Int(nullable: false));
        }
        
        /// <summary>
        /// Drops the columns in the reverse of Up's order.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.TriggeredActions", "DeploymentContextType");
            DropColumn("dbo.ScheduledActions", "DeploymentContextType");
            DropColumn("dbo.MetadataInheritances", "DeploymentContextType");
            DropColumn("dbo.CalculatedExpressions", "DeploymentContextType");
            DropColumn("dbo.Aggregations", "DeploymentContextType");
        }
    }
}
