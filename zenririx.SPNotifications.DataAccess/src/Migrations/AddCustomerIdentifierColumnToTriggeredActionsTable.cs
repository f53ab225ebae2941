namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddCustomerIdentifierColumnToTriggeredActionsTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(AddCustomerIdentifierColumnToTriggeredActionsTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201905161411590_AddCustomerIdentifierColumnToTriggeredActionsTable"; }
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
            AddColumn("dbo.TriggeredActions", "CustomerIdentifier", c => c.Guid(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.TriggeredActions", "CustomerIdentifier");
        }
    }
}
