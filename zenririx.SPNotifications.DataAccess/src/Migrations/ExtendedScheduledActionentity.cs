/*
 * Adds a required CronHumanText text column to ScheduledActions, and drops it, with any stored
 * values, on rollback.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ExtendedScheduledActionentity : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ScheduledActions", "CronHumanText", c => c.String(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ScheduledActions", "CronHumanText");
        }
    }
}
