namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddIsFolderColumnToValuesTables : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.CountValues", "IsFolder", c => c.Boolean(nullable: false));
            AddColumn("dbo.DateTimeValues", "IsFolder", c => c.Boolean(nullable: false));
            AddColumn("dbo.LookupListValues", "IsFolder", c => c.Boolean(nullable: false));
            AddColumn("dbo.NumberValues", "IsFolder", c => c.Boolean(nullable: false));
            AddColumn("dbo.StringValues", "IsFolder", c => c.Boolean(nullable: false));
            CreateIndex("dbo.CountValues", "IsFolder");
            CreateIndex("dbo.DateTimeValues", "IsFolder");
            CreateIndex("dbo.LookupListValues", "IsFolder");
            CreateIndex("dbo.NumberValues", "IsFolder");
            CreateIndex("dbo.StringValues", "IsFolder");
            DropColumn("dbo.LookupListValues", "PrevParentId");
        }
        
        public override void Down()
        {
            AddColumn("dbo.LookupListValues", "PrevParentId", c => c.Int());
            DropIndex("dbo.StringValues", new[] { "IsFolder" });
            DropIndex("dbo.NumberValues", new[] { "IsFolder" });
            DropIndex("dbo.LookupListValues", new[] { "IsFolder" });
            DropIndex("dbo.DateTimeValues", new[] { "IsFolder" });
            DropIndex("dbo.CountValues", new[] { "IsFolder" });
            DropColumn("dbo.StringValues", "IsFolder");
            DropColumn("dbo.NumberValues", "IsFolder");
            DropColumn("dbo.LookupListValues", "IsFolder");
            DropColumn("dbo.DateTimeValues", "IsFolder");
            DropColumn("dbo.CountValues", "IsFolder");
        }
    }
}
