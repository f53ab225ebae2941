/*
 * Converts PublishDatas.ClientId from text to a non-null GUID column.
 */
using System;
using System.Data.Entity.Migrations;

namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChangedClientIdColumnType : DbMigration
    {
        public override void Up()
        {
            // Rows with a NULL ClientId first get one fixed GUID text; otherwise the non-null
            // conversion fails on them.
            var fixer_for_existing_null_clientids = Guid.Empty.ToString("D");
            Sql($@"UPDATE [PublishDatas] SET [ClientId]='{fixer_for_existing_null_clientids}' WHERE [ClientId] IS NULL");

            AlterColumn("dbo.PublishDatas", "ClientId", c => c.Guid(nullable: false));
        }
        
        /// <summary>
        /// Values filled in by Up remain after reverting.
        /// </summary>
        public override void Down()
        {
            AlterColumn("dbo.PublishDatas", "ClientId", c => c.String());
        }
    }
}
