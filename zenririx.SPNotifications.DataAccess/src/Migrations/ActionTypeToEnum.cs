/*
 * Replaces the foreign-key link from Actions and WebHookActionDefinitions to the ActionTypes
 * lookup table with a plain integer ActionType column on each, then drops the lookup table; Down
 * rebuilds the table and the keyed ActionTypeId columns. Steps run in the order listed, so each
 * constraint comes off before the column it covers and goes back on after it.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ActionTypeToEnum : DbMigration
    {
        public override void Up()
        {
            // Both foreign keys and their indexes are removed first, because SQL Server refuses to
            // drop a column that a constraint or index still references.
            DropForeignKey("dbo.Actions", "ActionTypeId", "dbo.ActionTypes");
            DropForeignKey("dbo.WebHookActionDefinitions", "ActionTypeId", "dbo.ActionTypes");
            DropIndex("dbo.Actions", new[] { "ActionTypeId" });
            DropIndex("dbo.WebHookActionDefinitions", new[] { "ActionTypeId" });
            // The new non-nullable int columns are not filled from ActionTypeId; no step here
            // carries the old key values across.
            AddColumn("dbo.Actions", "ActionType", c => c.Int(nullable: false));
            AddColumn("dbo.WebHookActionDefinitions", "ActionType", c => c.Int(nullable: false));
            DropColumn("dbo.Actions", "ActionTypeId");
            DropColumn("dbo.WebHookActionDefinitions", "ActionTypeId");
            DropTable("dbo.ActionTypes");
        }
        
        public override void Down()
        {
            // The lookup table is created first so that the foreign keys added at the end have a
            // table to point at; its Id is an identity key.
            CreateTable(
                "dbo.ActionTypes",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 256),
                        Description = c.String(nullable: false, maxLength: 25),
                        ClrType = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            AddColumn("dbo.WebHookActionDefinitions", "ActionTypeId", c => c.Int(nullable: false));
            AddColumn("dbo.Actions", "ActionTypeId", c => c.Int(nullable: false));
            DropColumn("dbo.WebHookActionDefinitions", "ActionType");
            DropColumn("dbo.Actions", "ActionType");
            CreateIndex("dbo.WebHookActionDefinitions", "ActionTypeId");
            CreateIndex("dbo.Actions", "ActionTypeId");
            AddForeignKey("dbo.WebHookActionDefinitions", "ActionTypeId", "dbo.ActionTypes", "Id", cascadeDelete: true);
            AddForeignKey("dbo.Actions", "ActionTypeId", "dbo.ActionTypes", "Id", cascadeDelete: true);
        }
    }
}
