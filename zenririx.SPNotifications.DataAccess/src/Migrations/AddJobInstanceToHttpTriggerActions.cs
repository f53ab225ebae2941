/*
 * Adds a nullable JobInstanceId string column of up to 128 characters to HttpTriggerActions, and
 * Down drops it again.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddJobInstanceToHttpTriggerActions : DbMigration
    {
        public override void Up()
        {
            // Existing rows are left with null here.
            AddColumn("dbo.HttpTriggerActions", "JobInstanceId", c => c.String(maxLength: 128));
        }
        
        public override void Down()
        {
            DropColumn("dbo.HttpTriggerActions", "JobInstanceId");
        }
    }
}
