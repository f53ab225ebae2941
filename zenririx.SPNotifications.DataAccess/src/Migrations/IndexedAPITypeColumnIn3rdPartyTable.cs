/*
 * Caps APIType at 256 characters and indexes it; Down drops the index before turning the column
 * back into an unbounded string.
 */
using System;
using System.Data.Entity.Migrations;
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    public partial class IndexedAPITypeColumnIn3rdPartyTable : DbMigration
    {
        public override void Up()
        {
            // The length cap has to come before CreateIndex because SQL Server cannot use an
            // nvarchar(max) column as an index key.
            AlterColumn("dbo.3rdPartyAPIKeys", "APIType", c => c.String(maxLength: 256));
            CreateIndex("dbo.3rdPartyAPIKeys", "APIType");
        }
        
        public override void Down()
        {
            DropIndex("dbo.3rdPartyAPIKeys", new[] { "APIType" });
            AlterColumn("dbo.3rdPartyAPIKeys", "APIType", c => c.String());
        }
    }
}
