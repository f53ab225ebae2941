namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class ExtendedScheduledActionTables : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ExtendedScheduledActionTables));
        
        public override void Up()
        {
            DropForeignKey("dbo.ExecutedActions", "TriggerActionId", "dbo.TriggerActions");
            DropIndex("dbo.ExecutedActions", new[] { "TriggerActionId" });
            AddColumn("dbo.ExecutedActions", "Order", c => c.Int(nullable: false));
            AddColumn("dbo.ExecutedActions", "Status", c => c.Int(nullable: false));
            AddColumn("dbo.ExecutedActions", "ScheduledActionId", c => c.Guid(nullable: false));
            AddColumn("dbo.TriggerActions", "ScheduledActionId", c => c.Guid(nullable: false));
            AddColumn("dbo.ScheduledActions", "TenantId", c => c.Int(nullable: false));
            AlterColumn("dbo.ExecutedActions", "ActionInfo", c => c.String(nullable: false));
            CreateIndex("dbo.ExecutedActions", "ScheduledActionId");
            CreateIndex("dbo.TriggerActions", "ScheduledActionId");
            AddForeignKey("dbo.ExecutedActions", "ScheduledActionId", "dbo.ScheduledActions", "Id", cascadeDelete: true);
            AddForeignKey("dbo.TriggerActions", "ScheduledActionId", "dbo.ScheduledActions", "Id", cascadeDelete: true);
            DropColumn("dbo.ExecutedActions", "TriggerActionId");
            DropColumn("dbo.ExecutedActions", "TriggeringActionId");
            DropColumn("dbo.TriggerActions", "TriggeringActionId");
        }
        
        public override void Down()
        {
            AddColumn("dbo.TriggerActions", "TriggeringActionId", c => c.Guid(nullable: false));
            AddColumn("dbo.ExecutedActions", "TriggeringActionId", c => c.Guid(nullable: false));
            AddColumn("dbo.ExecutedActions", "TriggerActionId", c => c.Guid(nullable: false));
            DropForeignKey("dbo.TriggerActions", "ScheduledActionId", "dbo.ScheduledActions");
            DropForeignKey("dbo.ExecutedActions", "ScheduledActionId", "dbo.ScheduledActions");
            DropIndex("dbo.TriggerActions", new[] { "ScheduledActionId" });
            DropIndex("dbo.ExecutedActions", new[] { "ScheduledActionId" });
            AlterColumn("dbo.ExecutedActions", "ActionInfo", c => c.String());
            DropColumn("dbo.ScheduledActions", "TenantId");
            DropColumn("dbo.TriggerActions", "ScheduledActionId");
            DropColumn("dbo.ExecutedActions", "ScheduledActionId");
            DropColumn("dbo.ExecutedActions", "Status");
            DropColumn("dbo.ExecutedActions", "Order");
            CreateIndex("dbo.ExecutedActions", "TriggerActionId");
            AddForeignKey("dbo.ExecutedActions", "TriggerActionId", "dbo.TriggerActions", "Id", cascadeDelete: true);
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201707311159297_ExtendedScheduledActionTables"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
