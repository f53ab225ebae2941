namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddedDatesToScheduledActions : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddedDatesToScheduledActions));
        
        public override void Up()
        {
            AddColumn("dbo.ScheduledActions", "CreatedDate", c => c.DateTime(nullable: false));
            AddColumn("dbo.ScheduledActions", "ModifiedDate", c => c.DateTime(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ScheduledActions", "ModifiedDate");
            DropColumn("dbo.ScheduledActions", "CreatedDate");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201708011502582_AddedDatesToScheduledActions"; }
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
