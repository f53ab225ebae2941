namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddedIsDeletedColumn : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.LogRecords", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.UserSources", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.NCMessages", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.NCCampaigns", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.UserSubAccounts", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.UserAccounts", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.NCDeliveryLogs", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.NCMessageSettings", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.AllUserFilterTypes", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.DHGeneralSettings", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.NCHistoryLogs", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.ODUsers", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.UserAccountFilters", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.NCDHItems", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.NCPromotionDateFilters", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.NCMIOSettings", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.ODFolders", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.OnLoadLogs", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.NCLocalCampaigns", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.NCLocalMessages", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.NCLocalSchedulers", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.NCLCDeliveryLogs", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.NCLCHistoryLogs", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.TenancySettings", "IsDeleted", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.TenancySettings", "IsDeleted");
            DropColumn("dbo.NCLCHistoryLogs", "IsDeleted");
            DropColumn("dbo.NCLCDeliveryLogs", "IsDeleted");
            DropColumn("dbo.NCLocalSchedulers", "IsDeleted");
            DropColumn("dbo.NCLocalMessages", "IsDeleted");
            DropColumn("dbo.NCLocalCampaigns", "IsDeleted");
            DropColumn("dbo.OnLoadLogs", "IsDeleted");
            DropColumn("dbo.ODFolders", "IsDeleted");
            DropColumn("dbo.NCMIOSettings", "IsDeleted");
            DropColumn("dbo.NCPromotionDateFilters", "IsDeleted");
            DropColumn("dbo.NCDHItems", "IsDeleted");
            DropColumn("dbo.UserAccountFilters", "IsDeleted");
            DropColumn("dbo.ODUsers", "IsDeleted");
            DropColumn("dbo.NCHistoryLogs", "IsDeleted");
            DropColumn("dbo.DHGeneralSettings", "IsDeleted");
            DropColumn("dbo.AllUserFilterTypes", "IsDeleted");
            DropColumn("dbo.NCMessageSettings", "IsDeleted");
            DropColumn("dbo.NCDeliveryLogs", "IsDeleted");
            DropColumn("dbo.UserAccounts", "IsDeleted");
            DropColumn("dbo.UserSubAccounts", "IsDeleted");
            DropColumn("dbo.NCCampaigns", "IsDeleted");
            DropColumn("dbo.NCMessages", "IsDeleted");
            DropColumn("dbo.UserSources", "IsDeleted");
            DropColumn("dbo.LogRecords", "IsDeleted");
        }
    }
}
