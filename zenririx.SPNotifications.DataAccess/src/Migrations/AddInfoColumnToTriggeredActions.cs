namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddInfoColumnToTriggeredActions : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(AddInfoColumnToTriggeredActions));
        
        string IMigrationMetadata.Id
        {
            get { return "201905061422143_AddInfoColumnToTriggeredActions"; }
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
            AddColumn("dbo.TriggeredActions", "Info", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.TriggeredActions", "Info");
        }
    }
}
