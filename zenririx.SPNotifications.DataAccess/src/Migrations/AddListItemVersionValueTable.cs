namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddListItemVersionValueTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(AddListItemVersionValueTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201905100814015_AddListItemVersionValueTable"; }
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
            CreateTable(
                "dbo.ListItemVersionValues",
                c => new
                    {
                        ItemId = c.Int(nullable: false),
                        ChangeLogId = c.Int(nullable: false),
                        VersionId = c.Int(nullable: false),
                        NewValue = c.String(nullable: false),
                        MarkedForDelete = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => new { t.ItemId, t.ChangeLogId })
                .ForeignKey("dbo.ChangeLogs", t => t.ChangeLogId, cascadeDelete: true)
                .Index(t => t.ChangeLogId)
                .Index(t => t.VersionId)
                .Index(t => t.MarkedForDelete);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.ListItemVersionValues", "ChangeLogId", "dbo.ChangeLogs");
            DropIndex("dbo.ListItemVersionValues", new[] { "MarkedForDelete" });
            DropIndex("dbo.ListItemVersionValues", new[] { "VersionId" });
            DropIndex("dbo.ListItemVersionValues", new[] { "ChangeLogId" });
            DropTable("dbo.ListItemVersionValues");
        }
    }
}
