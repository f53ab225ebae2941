/*
 * Tracks timer-job liveness in the TimerJobsHeartbeats table with raw SQL, one row per instance
 * and job type. Running instances call UpdateHeartbeat to stamp themselves online and SetOffline
 * when they stop. A monitor reads stale or stopped rows with GetOfflineHeartbeats, and
 * CleanUpOldInstanses deletes old rows. Each statement runs in a fresh SqlAzureExecutionStrategy,
 * which reruns the whole delegate on transient SQL errors.
 */
using zenririx.SPNotifications.DataAccess.Entities.TimerJobsHeartbeat;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public class TimerJobsHeartbeatRepository : GenericRepository<TimerJobsHeartbeat>
    {
        public TimerJobsHeartbeatRepository(NotificationsContext context) : base(context)
        {
        }

        public void UpdateHeartbeat(string instanceId, JobType jobType)
        {
            new SqlAzureExecutionStrategy().Execute(() =>
                {
                    // The update runs first and the insert runs only when @@ROWCOUNT is 0, so the
                    // first beat creates the row and later beats refresh it with the database
                    // clock's GETUTCDATE().
                    string sql = @"UPDATE TimerJobsHeartbeats SET LastHeartbeat = GETUTCDATE(), IsOnline = 1 WHERE InstanceId = @instanceId AND JobType = @jobType;
                IF @@ROWCOUNT = 0
                BEGIN
                    INSERT INTO TimerJobsHeartbeats (InstanceId, JobType, LastHeartbeat, IsOnline) 
                    VALUES (@instanceId, @jobType, GETUTCDATE(), 1);
                END";

                    var parameters = new[]
                    {
                    new SqlParameter("@instanceId", instanceId),
                    new SqlParameter("@jobType", jobType)
                };

                    context.Database.ExecuteSqlCommand(sql, parameters);
                }
            );


        }

        public void SetOffline(string instanceId, JobType jobType)
        {
            new SqlAzureExecutionStrategy().Execute(() =>
                {
                    // Only IsOnline changes and LastHeartbeat keeps its value; an instance and job
                    // type with no row change nothing.
                    string sql = "UPDATE TimerJobsHeartbeats SET IsOnline = 0 WHERE InstanceId = @instanceId AND JobType = @jobType";

                    var parameters = new[]
                    {
                    new SqlParameter("@instanceId", instanceId),
                    new SqlParameter("@jobType", jobType)
                };

                    context.Database.ExecuteSqlCommand(sql, parameters);
                }

            );


        }


        public List<TimerJobsHeartbeat> GetOfflineHeartbeats(JobType jobType, int thresholdMinutes)
        {
            // This cutoff comes from this machine's clock but is compared with stamps from the
            // database clock; for 5 minutes at 12:00, rows older than 11:55 or with IsOnline 0 are
            // returned.
            var thresholdTime = DateTime.UtcNow.AddMinutes(-thresholdMinutes);

            return (new SqlAzureExecutionStrategy()).Execute(() =>
            {
                string sql = "SELECT * FROM TimerJobsHeartbeats WHERE JobType = @jobType AND (IsOnline = 0 OR LastHeartbeat < @thresholdTime)";

                var parameters = new[]
                {
                new SqlParameter("@jobType", jobType),
                new SqlParameter("@thresholdTime", thresholdTime)
            };

                // ToList runs the read inside the strategy, so a retry covers it; result columns
                // map to entity properties by name.
                return context.Database.SqlQuery<TimerJobsHeartbeat>(sql, parameters).ToList();


            });
        }

        public int CleanUpOldInstanses(int expirationHours)
        {
            var cutoff = DateTime.UtcNow.AddHours(-expirationHours);

            return new SqlAzureExecutionStrategy().Execute(() =>
            {
                // JobType and IsOnline are ignored; for 24 hours at noon, rows last stamped before
                // noon the day before are deleted and their count is returned.
                string sql = "DELETE FROM TimerJobsHeartbeats WHERE LastHeartbeat < @cutoff";

                var parameters = new[]
                {
                new SqlParameter("@cutoff", cutoff)
            };

                return context.Database.ExecuteSqlCommand(sql, parameters);

            });
        }
    }
}
