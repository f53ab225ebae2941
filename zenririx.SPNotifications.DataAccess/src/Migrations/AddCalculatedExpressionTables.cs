/*
 * Defines an Entity Framework 6 migration that adds two tables: CalculatedExpressions, which
 * stores expression settings keyed by tenant, list and item, and CalculatedExpressionActions,
 * which links expressions to rows of the existing dbo.Actions table. Up creates both tables with
 * their keys and indexes, and Down undoes the same steps in reverse.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddCalculatedExpressionTables : DbMigration
    {
        public override void Up()
        {
            // Both foreign keys cascade, so deleting an action or an expression also deletes its
            // link rows.
            CreateTable(
                "dbo.CalculatedExpressionActions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CalculatedExpressionId = c.Int(nullable: false),
                        ActionId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Actions", t => t.ActionId, cascadeDelete: true)
                .ForeignKey("dbo.CalculatedExpressions", t => t.CalculatedExpressionId, cascadeDelete: true)
                .Index(t => t.CalculatedExpressionId)
                .Index(t => t.ActionId);
            
            // TargetColumnName is the only nullable column here. Expression and CalculationWebUrl
            // have no maxLength and so map to nvarchar(max) on SQL Server, while the indexed
            // string columns are capped at 256, which keeps them usable as index keys.
            CreateTable(
                "dbo.CalculatedExpressions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        TargetListUrl = c.String(nullable: false, maxLength: 256),
                        CalculationListId = c.Guid(nullable: false),
                        TargetColumnName = c.String(maxLength: 256),
                        Expression = c.String(nullable: false),
                        CalculationWebId = c.Guid(nullable: false),
                        CalculationWebUrl = c.String(nullable: false),
                        TenantId = c.Guid(nullable: false),
                        CalculationItemId = c.Int(nullable: false),
                        IsDisabled = c.Boolean(nullable: false),
                        ExecutionOrder = c.Int(nullable: false),
                        NeedToDelete = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.TargetListUrl)
                .Index(t => t.TargetColumnName)
                .Index(t => t.TenantId)
                .Index(t => t.NeedToDelete);
            
        }
        
        public override void Down()
        {
            // The foreign keys are removed first, because SQL Server refuses to drop a table that
            // a foreign key still references.
            DropForeignKey("dbo.CalculatedExpressionActions", "CalculatedExpressionId", "dbo.CalculatedExpressions");
            DropForeignKey("dbo.CalculatedExpressionActions", "ActionId", "dbo.Actions");
            DropIndex("dbo.CalculatedExpressions", new[] { "NeedToDelete" });
            DropIndex("dbo.CalculatedExpressions", new[] { "TenantId" });
            DropIndex("dbo.CalculatedExpressions", new[] { "TargetColumnName" });
            DropIndex("dbo.CalculatedExpressions", new[] { "TargetListUrl" });
            DropIndex("dbo.CalculatedExpressionActions", new[] { "ActionId" });
            DropIndex("dbo.CalculatedExpressionActions", new[] { "CalculatedExpressionId" });
            // CalculatedExpressions can be dropped before the link table only because its incoming
            // foreign key was already removed above.
            DropTable("dbo.CalculatedExpressions");
            DropTable("dbo.CalculatedExpressionActions");
        }
    }
}
