/*
 * Entity Framework migration that adds CustomerId, IsDeleted and a nullable FinishTime to the
 * Actions table, and indexes the last two.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedHadlingSoftDeleteToActions : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Actions", "CustomerId", c => c.Int(nullable: false));
            AddColumn("dbo.Actions", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.Actions", "FinishTime", c => c.DateTime());
            // The indexes are created after their columns exist; CustomerId gets no index here.
            CreateIndex("dbo.Actions", "IsDeleted");
            CreateIndex("dbo.Actions", "FinishTime");
        }
        
        public override void Down()
        {
            // The indexes are dropped before their columns, because a column cannot be dropped
            // while an index still covers it.
            DropIndex("dbo.Actions", new[] { "FinishTime" });
            DropIndex("dbo.Actions", new[] { "IsDeleted" });
            DropColumn("dbo.Actions", "FinishTime");
            DropColumn("dbo.Actions", "IsDeleted");
            DropColumn("dbo.Actions", "CustomerId");
        }
    }
}
