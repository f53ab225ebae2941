/*
 * Migration that adds a required SolutionId guid and a required WebUrl text column to
 * 3rdPartyAPIKeys and indexes both; Down reverses it.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Extend3rdPartyAPIKeysTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.3rdPartyAPIKeys", "SolutionId", c => c.Guid(nullable: false));
            // Capping WebUrl at 256 characters keeps it short enough for SQL Server to index.
            AddColumn("dbo.3rdPartyAPIKeys", "WebUrl", c => c.String(nullable: false, maxLength: 256));
            CreateIndex("dbo.3rdPartyAPIKeys", "SolutionId");
            CreateIndex("dbo.3rdPartyAPIKeys", "WebUrl");
        }
        
        public override void Down()
        {
            // Each index is dropped before the column it covers.
            DropIndex("dbo.3rdPartyAPIKeys", new[] { "WebUrl" });
            DropIndex("dbo.3rdPartyAPIKeys", new[] { "SolutionId" });
            DropColumn("dbo.3rdPartyAPIKeys", "WebUrl");
            DropColumn("dbo.3rdPartyAPIKeys", "SolutionId");
        }
    }
}
