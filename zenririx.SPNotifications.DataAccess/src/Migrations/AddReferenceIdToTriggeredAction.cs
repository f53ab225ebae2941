/*
 * Adds a required, non-uniquely indexed ReferenceId GUID column to TriggeredActions.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddReferenceIdToTriggeredAction : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.TriggeredActions", "ReferenceId", c => c.Guid(nullable: false));
            CreateIndex("dbo.TriggeredActions", "ReferenceId");
        }
        
        public override void Down()
        {
            // The index is dropped before the column, since SQL Server will not drop a column an
            // index still depends on.
            DropIndex("dbo.TriggeredActions", new[] { "ReferenceId" });
            DropColumn("dbo.TriggeredActions", "ReferenceId");
        }
    }
}
