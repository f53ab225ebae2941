/*
 * Adds an optional JobInstanceId text column, up to 128 characters, to the Actions table; Down
 * removes it.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddJobInstanceToActions : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Actions", "JobInstanceId", c => c.String(maxLength: 128));
        }
        
        public override void Down()
        {
            // Dropping the column discards any stored job instance ids.
            DropColumn("dbo.Actions", "JobInstanceId");
        }
    }
}
