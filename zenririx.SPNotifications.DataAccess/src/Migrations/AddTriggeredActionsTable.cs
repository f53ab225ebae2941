/*
 * Defines an Entity Framework 6 code-first migration that adds and removes the
 * dbo.TriggeredActions table. Up creates the table with an identity key, two foreign keys, six
 * single-column indexes and a dynamic-filter annotation. Down undoes each of those steps. This
 * partial class pairs with the metadata part, which supplies the migration Id and reads the Target
 * model from the resource named "Target".
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Migrations;
    
    public partial class AddTriggeredActionsTable : DbMigration
    {
        /// <summary>
        /// Every column is NOT NULL except Action and PublishDataId, so a row may lack an Action
        /// and a PublishDatas link but always needs a ChangeLogs row.
        /// </summary>
        public override void Up()
        {
            // The annotation ties the EntityFramework.DynamicFilters definition for
            // TriggeredAction IsDeleted to this table, and Down removes it under the same key.
            CreateTable(
                "dbo.TriggeredActions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        TargetListId = c.Guid(nullable: false),
                        ChangeLogId = c.Int(nullable: false),
                        SolutionId = c.Guid(nullable: false),
                        JobExecutionOrder = c.Int(nullable: false),
                        TargetItemId = c.Long(nullable: false),
                        Trigger = c.Int(nullable: false),
                        TargetListUrl = c.String(nullable: false, maxLength: 150),
                        Action = c.String(maxLength: 256),
                        WebId = c.Guid(nullable: false),
                        TargetListItemGuid = c.Guid(nullable: false),
                        Title = c.String(nullable: false, maxLength: 256),
                        Created = c.DateTime(nullable: false),
                        Modified = c.DateTime(nullable: false),
                        ItemCreatedById = c.Int(nullable: false),
                        ItemModifiedById = c.Int(nullable: false),
                        NeedToDelete = c.Boolean(nullable: false),
                        Deleted = c.Boolean(nullable: false),
                        PublishDataId = c.Int(),
                    },
                annotations: new Dictionary<string, object>
                {
                    { "DynamicFilter_TriggeredAction_IsDeleted", "EntityFramework.DynamicFilters.DynamicFilterDefinition" },
                })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ChangeLogs", t => t.ChangeLogId)
                .ForeignKey("dbo.PublishDatas", t => t.PublishDataId)
                .Index(t => t.TargetListId)
                .Index(t => t.ChangeLogId)
                .Index(t => t.SolutionId)
                .Index(t => t.TargetListUrl)
                .Index(t => t.NeedToDelete)
                .Index(t => t.PublishDataId);
            
        }
        
        public override void Down()
        {
            // Down runs in reverse of Up: first the foreign keys, then the indexes in reverse
            // creation order, then the table.
            DropForeignKey("dbo.TriggeredActions", "PublishDataId", "dbo.PublishDatas");
            DropForeignKey("dbo.TriggeredActions", "ChangeLogId", "dbo.ChangeLogs");
            DropIndex("dbo.TriggeredActions", new[] { "PublishDataId" });
            DropIndex("dbo.TriggeredActions", new[] { "NeedToDelete" });
            DropIndex("dbo.TriggeredActions", new[] { "TargetListUrl" });
            DropIndex("dbo.TriggeredActions", new[] { "SolutionId" });
            DropIndex("dbo.TriggeredActions", new[] { "ChangeLogId" });
            DropIndex("dbo.TriggeredActions", new[] { "TargetListId" });
            // The removed annotation repeats the key and value Up added, so it matches the one
            // stored when the table was created.
            DropTable("dbo.TriggeredActions",
                removedAnnotations: new Dictionary<string, object>
                {
                    { "DynamicFilter_TriggeredAction_IsDeleted", "EntityFramework.DynamicFilters.DynamicFilterDefinition" },
                });
        }
    }
}
