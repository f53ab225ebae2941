/*
 * Adds a PublishDatas table and links four existing tables to it through an optional, indexed
 * PublishDataId foreign key, with Down removing everything in the opposite order. The ClientId
 * column created here as text is turned into a non-null GUID by ChangedClientIdColumnType.
 */
using System;
using System.Data.Entity.Migrations;

namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedPublishData : DbMigration
    {
        public override void Up()
        {
            // The table is created first so the foreign keys added below have a target; Id is an
            // identity column, so the database assigns each row's key.
            CreateTable(
                "dbo.PublishDatas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        PublishId = c.Guid(nullable: false),
                        Data = c.String(),
                        ClientId = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // The new columns are nullable, so existing rows stay valid without a value and need
            // no backfill.
            AddColumn("dbo.Aggregations", "PublishDataId", c => c.Int());
            AddColumn("dbo.CalculatedExpressions", "PublishDataId", c => c.Int());
            AddColumn("dbo.ScheduledActions", "PublishDataId", c => c.Int());
            AddColumn("dbo.MetadataInheritances", "PublishDataId", c => c.Int());
            CreateIndex("dbo.Aggregations", "PublishDataId");
            CreateIndex("dbo.CalculatedExpressions", "PublishDataId");
            CreateIndex("dbo.ScheduledActions", "PublishDataId");
            CreateIndex("dbo.MetadataInheritances", "PublishDataId");
            // Each key references PublishDatas.Id, so a row can't point at a missing id and a
            // referenced PublishDatas row can't be deleted.
            AddForeignKey("dbo.Aggregations", "PublishDataId", "dbo.PublishDatas", "Id");
            AddForeignKey("dbo.CalculatedExpressions", "PublishDataId", "dbo.PublishDatas", "Id");
            AddForeignKey("dbo.ScheduledActions", "PublishDataId", "dbo.PublishDatas", "Id");
            AddForeignKey("dbo.MetadataInheritances", "PublishDataId", "dbo.PublishDatas", "Id");
        }
        
        public override void Down()
        {
            // Constraints go before indexes and columns, and the table goes last, because SQL
            // Server refuses to drop a table still referenced by a foreign key.
            DropForeignKey("dbo.MetadataInheritances", "PublishDataId", "dbo.PublishDatas");
            DropForeignKey("dbo.ScheduledActions", "PublishDataId", "dbo.PublishDatas");
            DropForeignKey("dbo.CalculatedExpressions", "PublishDataId", "dbo.PublishDatas");
            DropForeignKey("dbo.Aggregations", "PublishDataId", "dbo.PublishDatas");
            DropIndex("dbo.MetadataInheritances", new[] { "PublishDataId" });
            DropIndex("dbo.ScheduledActions", new[] { "PublishDataId" });
            DropIndex("dbo.CalculatedExpressions", new[] { "PublishDataId" });
            DropIndex("dbo.Aggregations", new[] { "PublishDataId" });
            DropColumn("dbo.MetadataInheritances", "PublishDataId");
            DropColumn("dbo.ScheduledActions", "PublishDataId");
            DropColumn("dbo.CalculatedExpressions", "PublishDataId");
            DropColumn("dbo.Aggregations", "PublishDataId");
            DropTable("dbo.PublishDatas");
        }
    }
}
