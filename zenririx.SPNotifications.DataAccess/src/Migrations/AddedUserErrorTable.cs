/*
 * Entity Framework migration that creates the UserErrors table, holding one row per recorded error
 * with its user, message, exception type, action, correlation id, stack trace and time, and drops
 * it on rollback.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedUserErrorTable : DbMigration
    {
        public override void Up()
        {
            // Id is an identity primary key that the database fills; UserId and CorrelationId each
            // get an index, and Message and StackTrace are the only nullable columns.
            CreateTable(
                "dbo.UserErrors",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        UserId = c.Int(nullable: false),
                        Message = c.String(),
                        ExceptionType = c.Int(nullable: false),
                        Action = c.Int(nullable: false),
                        CorrelationId = c.Guid(nullable: false),
                        StackTrace = c.String(),
                        Time = c.Long(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.UserId)
                .Index(t => t.CorrelationId);
        }
        
        public override void Down()
        {
            // Both indexes are dropped before the table, which reverses the order of Up.
            DropIndex("dbo.UserErrors", new[] { "CorrelationId" });
            DropIndex("dbo.UserErrors", new[] { "UserId" });
            DropTable("dbo.UserErrors");
        }
    }
}
