namespace zenririx.SPNotifications.DataAccess.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class RemoveIndexesFromListValues : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(RemoveIndexesFromListValues));

        public override void Up() {
            DropIndex("dbo.ListItemVersionValues", new[] { "VersionId" });
            DropIndex("dbo.ListValues", new[] { "IsCheckedOut" });
            DropIndex("dbo.LookupListValues", new[] { "IsFolder" });
            DropIndex("dbo.LookupListValues", new[] { "IsCheckedOut" });
        }
        
        public override void Down() {
            CreateIndex("dbo.LookupListValues", "IsCheckedOut");
            CreateIndex("dbo.LookupListValues", "IsFolder");
            CreateIndex("dbo.ListValues", "IsCheckedOut");
            CreateIndex("dbo.ListItemVersionValues", "VersionId");
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "202301230824441_RemoveIndexesFromListValues"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class RemoveExecutionFinishTimeIndexesForHistoryLogs : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(RemoveExecutionFinishTimeIndexesForHistoryLogs));

        public override void Up() {
            DropIndex("dbo.SAHistoryLogs", new[] { "FinishTime" });
            DropIndex("dbo.SAHistoryLogs", new[] { "ExecutionTime" });
            DropIndex("dbo.TAHistoryLogs", new[] { "FinishTime" });
            DropIndex("dbo.TAHistoryLogs", new[] { "ExecutionTime" });
        }
        
        public override void Down() {
            CreateIndex("dbo.TAHistoryLogs", "ExecutionTime");
            CreateIndex("dbo.TAHistoryLogs", "FinishTime");
            CreateIndex("dbo.SAHistoryLogs", "ExecutionTime");
            CreateIndex("dbo.SAHistoryLogs", "FinishTime");
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "202301231122487_RemoveExecutionFinishTimeIndexesForHistoryLogs"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class RemoveForeignKeyFromHistoryLog : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(RemoveForeignKeyFromHistoryLog));

        public override void Up() {
            DropForeignKey("dbo.SAHistoryLogs", "ScheduledActionId", "dbo.ScheduledActions");
            DropForeignKey("dbo.TAHistoryLogs", "TriggeredActionId", "dbo.TriggeredActions");
        }
        
        public override void Down() {
            AddForeignKey("dbo.TAHistoryLogs", "TriggeredActionId", "dbo.TriggeredActions", "Id", cascadeDelete: true);
            AddForeignKey("dbo.SAHistoryLogs", "ScheduledActionId", "dbo.ScheduledActions", "Id", cascadeDelete: true);
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "202301231155391_RemoveForeignKeyFromHistoryLog"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddedMissingIndexForTAHistoryLogs : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(AddedMissingIndexForTAHistoryLogs));

        public override void Up() {
        }
        
        public override void Down() {
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "202301261022045_AddedMissingIndexForTAHistoryLogs"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddNeedToDeleteForHistoryLogs : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(AddNeedToDeleteForHistoryLogs));

        public override void Up() {
            AddColumn("dbo.SAHistoryLogs", "NeedToDelete", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.TAHistoryLogs", "NeedToDelete", c => c.Boolean(nullable: false, defaultValue: false));
            CreateIndex("dbo.SAHistoryLogs", "NeedToDelete");
            CreateIndex("dbo.TAHistoryLogs", "NeedToDelete");
        }
        
        public override void Down() {
            DropIndex("dbo.TAHistoryLogs", new[] { "NeedToDelete" });
            DropIndex("dbo.SAHistoryLogs", new[] { "NeedToDelete" });
            DropColumn("dbo.TAHistoryLogs", "NeedToDelete");
            DropColumn("dbo.SAHistoryLogs", "NeedToDelete");
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "202301261045551_AddNeedToDeleteForHistoryLogs"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddDisabledColumn : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(AddDisabledColumn));

        public override void Up() {
            AddColumn("dbo.Aggregations", "Disabled", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.CalculatedExpressions", "Disabled", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.MetadataInheritances", "Disabled", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.ScheduledActions", "Disabled", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.TriggeredActions", "Disabled", c => c.Boolean(nullable: false, defaultValue: false));
            CreateIndex("dbo.Aggregations", "IsDeleted");
            CreateIndex("dbo.CalculatedExpressions", "IsDeleted");
            CreateIndex("dbo.MetadataInheritances", "IsDeleted");
        }
        
        public override void Down() {
            DropIndex("dbo.MetadataInheritances", new[] { "IsDeleted" });
            DropIndex("dbo.CalculatedExpressions", new[] { "IsDeleted" });
            DropIndex("dbo.Aggregations", new[] { "IsDeleted" });
            DropColumn("dbo.TriggeredActions", "Disabled");
            DropColumn("dbo.ScheduledActions", "Disabled");
            DropColumn("dbo.MetadataInheritances", "Disabled");
            DropColumn("dbo.CalculatedExpressions", "Disabled");
            DropColumn("dbo.Aggregations", "Disabled");
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "202302271128367_AddDisabledColumn"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class ChangeIndexesInActionsTable : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private const string IndexName = "IX_Actions_IsDeleted_Status";

        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(ChangeIndexesInActionsTable));

        public override void Up() {
            DropIndex("dbo.Actions", IndexName);
            DropIndex("dbo.Actions", new[] { "CustomerIdentifier" });
            DropIndex("dbo.Actions", new[] { "Status" });
            AlterColumn("dbo.Actions", "Hash", c => c.String(nullable: false, maxLength: 100));
            CreateIndex("dbo.Actions", "Hash");
            DropColumn("dbo.Actions", "CustomerIdentifier");
        }
        
        public override void Down() {
            AddColumn("dbo.Actions", "CustomerIdentifier", c => c.Guid(nullable: false));
            DropIndex("dbo.Actions", new[] { "Hash" });
            AlterColumn("dbo.Actions", "Hash", c => c.String(nullable: false));
            CreateIndex("dbo.Actions", "Status");
            CreateIndex("dbo.Actions", "CustomerIdentifier");
            Sql("CREATE NONCLUSTERED INDEX [IX_Actions_IsDeleted_Status] ON [dbo].[Actions]  ([IsDeleted], [Status]) INCLUDE ([CustomerIdentifier], [FailureCount], [Hash])");
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "202302271142486_ChangeIndexesInActionsTable"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddSolutionIdToConnectorSettings : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(AddSolutionIdToConnectorSettings));

        public override void Up() {
            AddColumn("dbo.ConnectorSettings", "SolutionId", c => c.Guid());
            CreateIndex("dbo.ConnectorSettings", "SolutionId");
        }
        
        public override void Down() {
            DropIndex("dbo.ConnectorSettings", new[] { "SolutionId" });
            DropColumn("dbo.ConnectorSettings", "SolutionId");
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "202304050839594_AddSolutionIdToConnectorSettings"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
