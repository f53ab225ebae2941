namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddConnectorSettingsTable : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.ConnectorSettings",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ConnectorName = c.String(nullable: false, maxLength: 50),
                        SettingsId = c.Guid(nullable: false),
                        TenantUrl = c.String(nullable: false, maxLength: 256),
                        TenantId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.ConnectorName)
                .Index(t => t.TenantId)
                .Index(t => t.TenantUrl);
            
        }
        
        public override void Down()
        {
            DropIndex("dbo.ConnectorSettings", new[] { "TenantUrl" });
            DropIndex("dbo.ConnectorSettings", new[] { "TenantId" });
            DropIndex("dbo.ConnectorSettings", new[] { "ConnectorName" });
            DropTable("dbo.ConnectorSettings");
        }
    }
}
