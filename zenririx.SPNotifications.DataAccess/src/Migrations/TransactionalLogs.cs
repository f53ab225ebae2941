/*
 * Replaces the IsLocked flag on Locks with a separate TransactionalLocks table keyed by a GUID.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class TransactionalLogs : DbMigration
    {
        public override void Up()
        {
            // The index goes first, because SQL Server won't drop a column that an index still
            // uses.
            DropIndex("dbo.Locks", new[] { "IsLocked" });
            
            CreateTable(
                "dbo.TransactionalLocks",
                c => new
                    {
                        LockKey = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.LockKey);
            
            DropColumn("dbo.Locks", "IsLocked");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Locks", "IsLocked", c => c.Boolean(nullable: false));
            DropTable("dbo.TransactionalLocks");
            // The index is rebuilt only after the column exists again.
            CreateIndex("dbo.Locks", "IsLocked");
        }
    }
}
