/*
 * Creates the HttpTriggerActions table, where each row is tied to a TriggeredActions row by a
 * required Guid key; Down undoes Up in reverse order.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Migrations;
    
    public partial class AddHttpTriggerActionsTable : DbMigration
    {
        public override void Up()
        {
            // Only the identity Id and the non-nullable columns must be set; ErrorMessage,
            // CreateTime and FinishTime may be null. Cascade delete removes these rows when their
            // TriggeredActions row is deleted. The annotation attaches the
            // EntityFramework.DynamicFilters definition for IsDeleted to the table.
            CreateTable(
                "dbo.HttpTriggerActions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        TriggeredActionId = c.Guid(nullable: false),
                        HttpStatusCode = c.Int(nullable: false),
                        RetriesOccurred = c.Int(nullable: false),
                        ErrorMessage = c.String(),
                        IsDeleted = c.Boolean(nullable: false),
                        CreateTime = c.DateTime(),
                        FinishTime = c.DateTime(),
                    },
                annotations: new Dictionary<string, object>
                {
                    { "DynamicFilter_HttpTriggerAction_IsDeleted", "EntityFramework.DynamicFilters.DynamicFilterDefinition" },
                })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.TriggeredActions", t => t.TriggeredActionId, cascadeDelete: true)
                .Index(t => t.TriggeredActionId)
                .Index(t => t.IsDeleted)
                .Index(t => t.FinishTime);
            
        }
        
        public override void Down()
        {
            // The foreign key is dropped first, and the indexes before the table, so nothing still
            // depends on what is being dropped.
            DropForeignKey("dbo.HttpTriggerActions", "TriggeredActionId", "dbo.TriggeredActions");
            DropIndex("dbo.HttpTriggerActions", new[] { "FinishTime" });
            DropIndex("dbo.HttpTriggerActions", new[] { "IsDeleted" });
            DropIndex("dbo.HttpTriggerActions", new[] { "TriggeredActionId" });
            // The filter annotation that Up added is removed along with the table.
            DropTable("dbo.HttpTriggerActions",
                removedAnnotations: new Dictionary<string, object>
                {
                    { "DynamicFilter_HttpTriggerAction_IsDeleted", "EntityFramework.DynamicFilters.DynamicFilterDefinition" },
                });
        }
    }
}
