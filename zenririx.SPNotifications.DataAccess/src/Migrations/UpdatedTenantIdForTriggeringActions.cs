namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class UpdatedTenantIdForTriggeringActions : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(UpdatedTenantIdForTriggeringActions));
        
        public override void Up()
        {
            /* Drop Constraint if exists*/
            Sql("IF EXISTS (SELECT * FROM sysobjects WHERE name = 'DF__Scheduled__Tenan__3E1D39E1') " + 
                "BEGIN " +
                    "ALTER TABLE dbo.ScheduledActions DROP CONSTRAINT DF__Scheduled__Tenan__3E1D39E1 " +
                "END");
            
            DropColumn("dbo.ScheduledActions", "TenantId");
            AddColumn("dbo.ScheduledActions", "TenantId", c => c.Guid(nullable: false));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.ScheduledActions", "TenantId", c => c.Int(nullable: false));
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201708081612374_UpdatedTenantIdForTriggeringActions"; }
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
