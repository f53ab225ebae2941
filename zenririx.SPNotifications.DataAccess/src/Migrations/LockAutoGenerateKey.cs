/*
 * Gives the Locks key a server default of newsequentialid() and rolls back to a key that inserts
 * must supply.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class LockAutoGenerateKey : DbMigration
    {
        public override void Up()
        {
            // ActionsLocks' foreign key depends on the primary key, which must go before the key
            // column can change, so both are dropped here and restored after with the same
            // cascading delete.
            DropForeignKey("dbo.ActionsLocks", "LockId", "dbo.Locks");
            DropPrimaryKey("dbo.Locks");
            AlterColumn("dbo.Locks", "Key", c => c.Guid(nullable: false, identity: true, defaultValueSql: "newsequentialid()"));
            AddPrimaryKey("dbo.Locks", "Key");
            AddForeignKey("dbo.ActionsLocks", "LockId", "dbo.Locks", "Key", cascadeDelete: true);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.ActionsLocks", "LockId", "dbo.Locks");
            DropPrimaryKey("dbo.Locks");
            AlterColumn("dbo.Locks", "Key", c => c.Guid(nullable: false));
            AddPrimaryKey("dbo.Locks", "Key");
            AddForeignKey("dbo.ActionsLocks", "LockId", "dbo.Locks", "Key", cascadeDelete: true);
        }
    }
}
