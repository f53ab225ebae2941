using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
	
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class RemovedActionStatus : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(RemovedActionStatus));

        string IMigrationMetadata.Id
        {
            get { return "201703160955301_RemovedActionStatus"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            DropForeignKey("dbo.Actions", "StatusId", "dbo.ActionStatus");
            DropIndex("dbo.Actions", new[] { "StatusId" });
            AddColumn("dbo.Actions", "Status", c => c.Int(nullable: false));
            CreateIndex("dbo.Actions", "CustomerId");
            CreateIndex("dbo.Actions", "Status");
            DropColumn("dbo.Actions", "StatusId");
            DropTable("dbo.ActionStatus");
        }
        
        public override void Down()
        {
            CreateTable(
                "dbo.ActionStatus",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 256),
                        Code = c.String(nullable: false, maxLength: 25),
                        Priority = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            AddColumn("dbo.Actions", "StatusId", c => c.Int(nullable: false));
            DropIndex("dbo.Actions", new[] { "Status" });
            DropIndex("dbo.Actions", new[] { "CustomerId" });
            DropColumn("dbo.Actions", "Status");
            CreateIndex("dbo.Actions", "StatusId");
            AddForeignKey("dbo.Actions", "StatusId", "dbo.ActionStatus", "Id", cascadeDelete: true);
        }
    }
}
