/*
 * Turns the one-lock-per-action link into a many-to-many relation: Actions lose their LockId key
 * and IsLocked flag, a join table ActionsLocks pairs action ids with lock GUIDs, and IsLocked
 * moves onto Locks. Down restores the single LockId column and its foreign key to Locks.Key.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ActionsLocksManyToMany : DbMigration
    {
        public override void Up()
        {
            DropForeignKey("dbo.Actions", "LockId", "dbo.Locks");
            DropIndex("dbo.Actions", new[] { "LockId" });
            // The composite primary key lets each action–lock pair appear once, and deleting an
            // action or a lock cascades to its rows here.
            CreateTable(
                "dbo.ActionsLocks",
                c => new
                    {
                        ActionId = c.Int(nullable: false),
                        LockId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => new { t.ActionId, t.LockId })
                .ForeignKey("dbo.Actions", t => t.ActionId, cascadeDelete: true)
                .ForeignKey("dbo.Locks", t => t.LockId, cascadeDelete: true)
                .Index(t => t.ActionId)
                .Index(t => t.LockId);
            
            AddColumn("dbo.Locks", "IsLocked", c => c.Boolean(nullable: false));
            DropColumn("dbo.Actions", "LockId");
            DropColumn("dbo.Actions", "IsLocked");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Actions", "IsLocked", c => c.Boolean(nullable: false));
            AddColumn("dbo.Actions", "LockId", c => c.Guid(nullable: false));
            // The join table's foreign keys and indexes are removed before the table itself is
            // dropped; the restored Actions.LockId gets its index and foreign key only after that.
            DropForeignKey("dbo.ActionsLocks", "LockId", "dbo.Locks");
            DropForeignKey("dbo.ActionsLocks", "ActionId", "dbo.Actions");
            DropIndex("dbo.ActionsLocks", new[] { "LockId" });
            DropIndex("dbo.ActionsLocks", new[] { "ActionId" });
            DropColumn("dbo.Locks", "IsLocked");
            DropTable("dbo.ActionsLocks");
            CreateIndex("dbo.Actions", "LockId");
            AddForeignKey("dbo.Actions", "LockId", "dbo.Locks", "Key", cascadeDelete: true);
        }
    }
}
