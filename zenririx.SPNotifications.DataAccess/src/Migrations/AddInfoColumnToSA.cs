/*
 * Adds a nullable, unbounded Info text column to ScheduledActions, and removes it, with its
 * contents, on rollback.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddInfoColumnToSA : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ScheduledActions", "Info", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ScheduledActions", "Info");
        }
    }
}
