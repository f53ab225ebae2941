/*
 * Schema migration that caps four URL columns at 256 characters and adds single-column indexes on
 * list ids, URLs, PublishId, SolutionId and IsDeleted across five tables, with Down undoing it in
 * reverse. Entity Framework's migrator calls Up or Down and pairs them with the Id and model
 * snapshot from the designer partial.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedMissingIndexes : DbMigration
    {
        /// <summary>
        /// Columns are narrowed before they are indexed because SQL Server cannot use an
        /// nvarchar(max) column as an index key; existing values longer than 256 characters make
        /// the alter fail.
        /// </summary>
        public override void Up()
        {
            AlterColumn("dbo.Aggregations", "WebUrl", c => c.String(nullable: false, maxLength: 256));
            AlterColumn("dbo.CalculatedExpressions", "WebUrl", c => c.String(nullable: false, maxLength: 256));
            AlterColumn("dbo.ScheduledActions", "TargetListUrl", c => c.String(nullable: false, maxLength: 256));
            AlterColumn("dbo.MetadataInheritances", "WebUrl", c => c.String(nullable: false, maxLength: 256));
            // Each CreateIndex builds a non-unique index under the default IX_<column> name, which
            // DropIndex in Down finds again from the same column list.
            CreateIndex("dbo.Aggregations", "SourceListId");
            CreateIndex("dbo.Aggregations", "TargetListId");
            CreateIndex("dbo.Aggregations", "WebUrl");
            CreateIndex("dbo.PublishDatas", "PublishId");
            CreateIndex("dbo.CalculatedExpressions", "TargetListId");
            CreateIndex("dbo.CalculatedExpressions", "WebUrl");
            CreateIndex("dbo.ScheduledActions", "TargetListUrl");
            CreateIndex("dbo.ScheduledActions", "SolutionId");
            CreateIndex("dbo.ScheduledActions", "IsDeleted");
            CreateIndex("dbo.MetadataInheritances", "SourceListId");
            CreateIndex("dbo.MetadataInheritances", "TargetListId");
            CreateIndex("dbo.MetadataInheritances", "WebUrl");
        }
        
        /// <summary>
        /// Indexes are dropped first because a column that is an index key can't be altered; the
        /// columns then go back to unbounded strings.
        /// </summary>
        public override void Down()
        {
            DropIndex("dbo.MetadataInheritances", new[] { "WebUrl" });
            DropIndex("dbo.MetadataInheritances", new[] { "TargetListId" });
            DropIndex("dbo.MetadataInheritances", new[] { "SourceListId" });
            DropIndex("dbo.ScheduledActions", new[] { "IsDeleted" });
            DropIndex("dbo.ScheduledActions", new[] { "SolutionId" });
            DropIndex("dbo.ScheduledActions", new[] { "TargetListUrl" });
            DropIndex("dbo.CalculatedExpressions", new[] { "WebUrl" });
            DropIndex("dbo.CalculatedExpressions", new[] { "TargetListId" });
            DropIndex("dbo.PublishDatas", new[] { "PublishId" });
            DropIndex("dbo.Aggregations", new[] { "WebUrl" });
            DropIndex("dbo.Aggregations", new[] { "TargetListId" });
            DropIndex("dbo.Aggregations", new[] { "SourceListId" });
            AlterColumn("dbo.MetadataInheritances", "WebUrl", c => c.String(nullable: false));
            AlterColumn("dbo.ScheduledActions", "TargetListUrl", c => c.String(nullable: false));
            AlterColumn("dbo.CalculatedExpressions", "WebUrl", c => c.String(nullable: false));
            AlterColumn("dbo.Aggregations", "WebUrl", c => c.String(nullable: false));
        }
    }
}
