/*
 * Adds a TimeZoneId string column to ScheduledActions, and Down removes it again.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedTimeZoneIdToScheduledActionConfiguration : DbMigration
    {
        public override void Up()
        {
            // With no length or nullable argument, c.String() gives a nullable column of unlimited
            // length.
            AddColumn("dbo.ScheduledActions", "TimeZoneId", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ScheduledActions", "TimeZoneId");
        }
    }
}
