namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class Add3rdPartyAPIKeysTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(Add3rdPartyAPIKeysTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201911121533271_Add3rdPartyAPIKeysTable"; }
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
                "dbo.3rdPartyAPIKeys",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        TenantId = c.Guid(nullable: false),
                        ConnectorName = c.String(),
                        Key = c.String(nullable: false, maxLength: 256),
                        ApiConfig = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.TenantId);
        }
        
        public override void Down()
        {
            DropIndex("dbo.3rdPartyAPIKeys", new[] { "TenantId" });
            DropTable("dbo.3rdPartyAPIKeys");
        }
    }
}
