namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddRelationshipForMIAndAggregationTables : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Aggregations", "Relationship", c => c.Int(nullable: false));
            AddColumn("dbo.MetadataInheritances", "Relationship", c => c.Int(nullable: false));
            DropColumn("dbo.Aggregations", "SourceListIsLib");
            DropColumn("dbo.MetadataInheritances", "TargetListIsLib");

            Sql("update dbo.Aggregations set Relationship=1 where SourceLookupColumnName is null");
            Sql("update dbo.MetadataInheritances set Relationship=1 where TargetLookupColumnName is null");
        }
        
        public override void Down()
        {
            AddColumn("dbo.MetadataInheritances", "TargetListIsLib", c => c.Boolean(nullable: false));
            AddColumn("dbo.Aggregations", "SourceListIsLib", c => c.Boolean(nullable: false));
            DropColumn("dbo.MetadataInheritances", "Relationship");
            DropColumn("dbo.Aggregations", "Relationship");
        }
    }
}
