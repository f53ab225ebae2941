namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddSourceColumnDataToAggregation : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Aggregations", "SourceColumnData", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Aggregations", "SourceColumnData");
        }
    }
}
