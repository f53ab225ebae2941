namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddIncrementVersionToCalculationBase : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(AddIncrementVersionToCalculationBase));
        
        string IMigrationMetadata.Id
        {
            get { return "201909201416041_AddIncrementVersionToCalculationBase"; }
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
            AddColumn("dbo.Aggregations", "IncrementVersion", c => c.Boolean(nullable: false));
            AddColumn("dbo.CalculatedExpressions", "IncrementVersion", c => c.Boolean(nullable: false));
            AddColumn("dbo.MetadataInheritances", "IncrementVersion", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MetadataInheritances", "IncrementVersion");
            DropColumn("dbo.CalculatedExpressions", "IncrementVersion");
            DropColumn("dbo.Aggregations", "IncrementVersion");
        }
    }
}
