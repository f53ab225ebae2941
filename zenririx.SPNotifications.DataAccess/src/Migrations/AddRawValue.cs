using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace zenririx.SPNotifications.DataAccess.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddRawValue : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddRawValue));

        string IMigrationMetadata.Id
        {
            get { return "201612011252473_AddRawValue"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return this.Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            AddColumn("dbo.LookupListValues", "RawValue", c => c.String());
            AddColumn("dbo.LookupListValues", "OldRawValue", c => c.String());
            DropColumn("dbo.LookupListValues", "Value");
            DropColumn("dbo.LookupListValues", "PrevValue");
        }
        
        public override void Down()
        {
            AddColumn("dbo.LookupListValues", "PrevValue", c => c.String());
            AddColumn("dbo.LookupListValues", "Value", c => c.String());
            DropColumn("dbo.LookupListValues", "OldRawValue");
            DropColumn("dbo.LookupListValues", "RawValue");
        }
    }
}
