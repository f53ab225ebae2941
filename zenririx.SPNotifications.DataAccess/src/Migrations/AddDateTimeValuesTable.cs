/*
 * Migration that creates the DateTimeValues table, holding one optional date for each pair of
 * ItemId and AggregationId and tied to the Aggregations table; Down removes each piece in reverse.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddDateTimeValuesTable : DbMigration
    {
        public override void Up()
        {
            // The composite key allows each ItemId only once per AggregationId. With
            // cascadeDelete, deleting an Aggregations row removes its date rows. ParentItemId is
            // indexed for lookups but has no foreign key.
            CreateTable(
                "dbo.DateTimeValues",
                c => new
                    {
                        ItemId = c.Int(nullable: false),
                        AggregationId = c.Int(nullable: false),
                        Value = c.DateTime(),
                        ParentItemId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.ItemId, t.AggregationId })
                .ForeignKey("dbo.Aggregations", t => t.AggregationId, cascadeDelete: true)
                .Index(t => t.AggregationId)
                .Index(t => t.ParentItemId);
        }
        
        public override void Down()
        {
            // Undoes Up in reverse order: the constraint first, then both indexes, then the table
            // itself.
            DropForeignKey("dbo.DateTimeValues", "AggregationId", "dbo.Aggregations");
            DropIndex("dbo.DateTimeValues", new[] { "ParentItemId" });
            DropIndex("dbo.DateTimeValues", new[] { "AggregationId" });
            DropTable("dbo.DateTimeValues");
        }
    }
}
