/*
 * Makes APIType non-nullable and keeps its 256-character limit; Down makes it nullable again.
 */
using System;
using System.Data.Entity.Migrations;
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    public partial class MarkedAsRequiredAPITypeColumnIn3rdPartyTable : DbMigration
    {
        public override void Up()
        {
            // The index is dropped and then recreated around each AlterColumn because SQL Server
            // will not alter a column that an index depends on.
            DropIndex("dbo.3rdPartyAPIKeys", new[] { "APIType" });
            AlterColumn("dbo.3rdPartyAPIKeys", "APIType", c => c.String(nullable: false, maxLength: 256));
            CreateIndex("dbo.3rdPartyAPIKeys", "APIType");
        }
        
        public override void Down()
        {
            DropIndex("dbo.3rdPartyAPIKeys", new[] { "APIType" });
            AlterColumn("dbo.3rdPartyAPIKeys", "APIType", c => c.String(maxLength: 256));
            CreateIndex("dbo.3rdPartyAPIKeys", "APIType");
        }
    }
}
