namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddListUrltoChangeLog : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ChangeLogs", "ListUrl", c => c.String(maxLength: 255));
            CreateIndex("dbo.ChangeLogs", "ListUrl");
        }
        
        public override void Down()
        {
            DropIndex("dbo.ChangeLogs", new[] { "ListUrl" });
            DropColumn("dbo.ChangeLogs", "ListUrl");
        }
    }
}
