/*
 * Adds a nullable LastNotifyDate timestamp to the aggregation, calculated expression, metadata
 * inheritance and triggered action tables; ScheduledActions is not among them.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddLastNotifyDateColumn : DbMigration
    {
        public override void Up()
        {
            // Because the columns are nullable, rows that existed before this migration hold null
            // here, so code reading them must handle it.
            AddColumn("dbo.Aggregations", "LastNotifyDate", c => c.DateTime());
            AddColumn("dbo.CalculatedExpressions", "LastNotifyDate", c => c.DateTime());
            AddColumn("dbo.MetadataInheritances", "LastNotifyDate", c => c.DateTime());
            AddColumn("dbo.TriggeredActions", "LastNotifyDate", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.TriggeredActions", "LastNotifyDate");
            DropColumn("dbo.MetadataInheritances", "LastNotifyDate");
            DropColumn("dbo.CalculatedExpressions", "LastNotifyDate");
            DropColumn("dbo.Aggregations", "LastNotifyDate");
        }
    }
}
