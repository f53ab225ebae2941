/*
 * Creates the TimerJobsHeartbeats table, keyed by instance and job type, and Down removes it.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddTimerJobHeartbeatTable : DbMigration
    {
        public override void Up()
        {
            // The composite key allows one row per InstanceId and JobType pair, so each instance
            // keeps a single LastHeartbeat per job type, and that column is indexed.
            CreateTable(
                "dbo.TimerJobsHeartbeats",
                c => new
                    {
                        InstanceId = c.String(nullable: false, maxLength: 128),
                        JobType = c.Int(nullable: false),
                        LastHeartbeat = c.DateTime(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => new { t.InstanceId, t.JobType })
                .Index(t => t.LastHeartbeat);
        }
        
        public override void Down()
        {
            // The index is dropped before its table.
            DropIndex("dbo.TimerJobsHeartbeats", new[] { "LastHeartbeat" });
            DropTable("dbo.TimerJobsHeartbeats");
        }
    }
}
