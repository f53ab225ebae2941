namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddMissingIndexes : DbMigration
    {
        public override void Up()
        {
            CreateIndex("dbo.ChangeLogs", "TenantId");
            CreateIndex("dbo.ChangeLogs", "ListId");
            CreateIndex("dbo.ScheduledActions", "IsDeleted");
            CreateIndex("dbo.TriggeredActions", "IsDeleted");
        }
        
        public override void Down()
        {
            DropIndex("dbo.TriggeredActions", new[] { "IsDeleted" });
            DropIndex("dbo.ScheduledActions", new[] { "IsDeleted" });
            DropIndex("dbo.ChangeLogs", new[] { "ListId" });
            DropIndex("dbo.ChangeLogs", new[] { "TenantId" });
        }
    }
}
