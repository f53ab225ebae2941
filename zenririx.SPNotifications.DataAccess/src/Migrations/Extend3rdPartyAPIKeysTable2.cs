/*
 * Entity Framework migration that replaces the SolutionId and WebUrl columns of the third-party
 * API key table with one indexed, nullable WebUrlSelector column of up to 256 characters; Down
 * puts back the old columns and their indexes.
 */
using System;
using System.Data.Entity.Migrations;
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    public partial class Extend3rdPartyAPIKeysTable2 : DbMigration
    {
        public override void Up()
        {
            // The indexes are dropped before their columns because SQL Server will not drop a
            // column that an index still uses.
            DropIndex("dbo.3rdPartyAPIKeys", new[] { "SolutionId" });
            DropIndex("dbo.3rdPartyAPIKeys", new[] { "WebUrl" });
            AddColumn("dbo.3rdPartyAPIKeys", "WebUrlSelector", c => c.String(maxLength: 256));
            CreateIndex("dbo.3rdPartyAPIKeys", "WebUrlSelector");
            DropColumn("dbo.3rdPartyAPIKeys", "SolutionId");
            DropColumn("dbo.3rdPartyAPIKeys", "WebUrl");
        }
        
        public override void Down()
        {
            // Down recreates the columns empty, because the values dropped by Up cannot be
            // restored.
            AddColumn("dbo.3rdPartyAPIKeys", "WebUrl", c => c.String(maxLength: 256));
            AddColumn("dbo.3rdPartyAPIKeys", "SolutionId", c => c.Guid(nullable: false));
            DropIndex("dbo.3rdPartyAPIKeys", new[] { "WebUrlSelector" });
            DropColumn("dbo.3rdPartyAPIKeys", "WebUrlSelector");
            CreateIndex("dbo.3rdPartyAPIKeys", "WebUrl");
            CreateIndex("dbo.3rdPartyAPIKeys", "SolutionId");
        }
    }
}
