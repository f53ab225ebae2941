/*
 * Checks the repository rules the web jobs depend on, each test working through its own UnitOfWork
 * against a real database. Names and lock values carry a per-run suffix, so rows left by earlier
 * runs never match. The tests cover claims by live instances, shared lock rows, heartbeat upserts,
 * batched removal of old history, the soft-delete filter and a database application lock.
 */
using System;
using System.Linq;
using Xunit;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.History;
using zenririx.SPNotifications.DataAccess.Entities.TimerJobsHeartbeat;

namespace zenririx.Tests.DataAccess
{
    /// <summary>
    /// The data-layer rules the web jobs rest on, through part 011's repositories against the SQL Server
    /// stand-in (PostgreSQL started by stubs/SqlServerOnPostgres/start-pg.sh). Names are unique per run.
    /// </summary>
    public class RepositoryRulesTests
    {
        /// <summary>
        /// Eight hex characters of a new GUID, fixed for the whole class and appended to instance
        /// ids, lock values and lock names.
        /// </summary>
        private static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 8);

        private static int AddAction(string hash)
        {
            using (var uow = new UnitOfWork())
            {
                // Each action gets its own lock value plus the one value shared by all actions of
                // this run, which the lock-sharing test compares.
                var action = uow.ActionsRepository.Add(Guid.NewGuid(), ActionType.DeleteAggregation, new[] { "lock-" + hash, "shared-" + Run }, hash);
                uow.Save();
                return action.Id;
            }
        }

        [Fact]
        public void ClaimGoesToOneLiveInstanceAndPassesOnWhenItsHeartbeatStops()
        {
            int id = AddAction("claim-" + Run);
            string a = "a-" + Run, b = "b-" + Run;
            using (var uow = new UnitOfWork())
            {
                uow.TimerJobsHeartbeatRepository.UpdateHeartbeat(a, JobType.Actions);
                uow.TimerJobsHeartbeatRepository.UpdateHeartbeat(b, JobType.Actions);
                // TryClaim returns the action's status when the instance gets or already holds the
                // claim, and null when another live instance holds it. That is why a's second
                // claim succeeds and b's is refused.
                Assert.Equal(ActionStatus.NotStarted, uow.ActionsRepository.TryClaim(id, a, 5));
                Assert.Null(uow.ActionsRepository.TryClaim(id, b, 5));
                Assert.Equal(ActionStatus.NotStarted, uow.ActionsRepository.TryClaim(id, a, 5));

                // Once a is offline, its claim passes to b. ReleaseClaim by a, which no longer
                // holds it, leaves b's claim in place, so a is refused. ReleaseInstanceClaims then
                // frees b's single claim, after which a can claim even though it is marked
                // offline.
                uow.TimerJobsHeartbeatRepository.SetOffline(a, JobType.Actions);
                Assert.Equal(ActionStatus.NotStarted, uow.ActionsRepository.TryClaim(id, b, 5));
                uow.ActionsRepository.ReleaseClaim(id, a);
                Assert.Null(uow.ActionsRepository.TryClaim(id, a, 5));
                Assert.Equal(1, uow.ActionsRepository.ReleaseInstanceClaims(b));
                Assert.Equal(ActionStatus.NotStarted, uow.ActionsRepository.TryClaim(id, a, 5));
            }
        }

        [Fact]
        public void ActionsOfTheSameLockValueShareOneLockRow()
        {
            int first = AddAction("lock1-" + Run), second = AddAction("lock2-" + Run);
            using (var uow = new UnitOfWork())
            {
                // Single fails if the shared value appears more than once among the first action's
                // locks; the second action must carry a lock with the same Key.
                var shared = uow.ActionsRepository.GetLocksByActionId(first).Single(l => l.Value == "shared-" + Run);
                Assert.Contains(uow.ActionsRepository.GetLocksByActionId(second), l => l.Key == shared.Key);
            }
        }

        [Fact]
        public void HeartbeatUpsertKeepsOneRowPerInstanceAndJobType()
        {
            string instance = "hb-" + Run;
            using (var uow = new UnitOfWork())
            {
                var heartbeats = uow.TimerJobsHeartbeatRepository;
                // The repeated update must leave one row, which Single checks after SetOffline;
                // the HttpTrigger row of the same instance is separate and stays online.
                heartbeats.UpdateHeartbeat(instance, JobType.SA);
                heartbeats.UpdateHeartbeat(instance, JobType.SA);
                heartbeats.UpdateHeartbeat(instance, JobType.HttpTrigger);
                Assert.Empty(heartbeats.GetOfflineHeartbeats(JobType.SA, 5).Where(h => h.InstanceId == instance));

                heartbeats.SetOffline(instance, JobType.SA);
                var offline = heartbeats.GetOfflineHeartbeats(JobType.SA, 5).Where(h => h.InstanceId == instance).ToList();
                Assert.Single(offline);
                Assert.False(offline[0].IsOnline);
                Assert.Empty(heartbeats.GetOfflineHeartbeats(JobType.HttpTrigger, 5).Where(h => h.InstanceId == instance));

                // A new heartbeat puts the SA row back online.
                heartbeats.UpdateHeartbeat(instance, JobType.SA);
                Assert.Empty(heartbeats.GetOfflineHeartbeats(JobType.SA, 5).Where(h => h.InstanceId == instance));
            }
        }

        [Fact]
        public void OldHistoryLogsAreDeletedInTopBatchesLeavingTheRecentAttempts()
        {
            // A random id from a high range keeps these five rows apart from other logs.
            int triggeredActionId = new Random().Next(1000000, int.MaxValue);
            var old = new DateTime(2000, 1, 1);
            using (var uow = new UnitOfWork())
            {
                // Five attempts share one old start time, and the cutoff is a day later, so all
                // five are older than it.
                for (int attempt = 1; attempt <= 5; attempt++)
                    uow.TAHistoryLogsRepository.Add(new TAHistoryLog { TriggeredActionId = triggeredActionId, AttemptNumber = attempt, ActionName = "run", StartTime = old });
                uow.Save();

                // sql:BatchDeleteSize is 2 in the tests' App.config, so the 3 rows go in two passes.
                Assert.Equal(3, uow.TAHistoryLogsRepository.RemoveOlderThanAndLeaveRecent(old.AddDays(1), 2));
                // With the 2 most recent attempts kept, attempts 1 to 3 are removed and 4 and 5
                // stay.
                var left = uow.TAHistoryLogsRepository.GetByTriggeredActionId(triggeredActionId).Select(l => l.AttemptNumber).OrderBy(n => n).ToArray();
                Assert.Equal(new[] { 4, 5 }, left);
            }
        }

        [Fact]
        public void SoftDeletedActionsAreHiddenUnlessTheFilterIsDisabled()
        {
            int id = AddAction("soft-" + Run);
            using (var uow = new UnitOfWork())
            {
                // MakeCompleted soft-deletes the loaded action; the next unit of work then reads
                // it without anything cached.
                uow.ActionsRepository.MakeCompleted(uow.ActionsRepository.GetActionForExecution(id));
                uow.Save();
            }
            using (var uow = new UnitOfWork())
            {
                Assert.Null(uow.ActionsRepository.GetActionForExecution(id));
                // GetSoftDeletedActions lists the hidden row, and the lookup after it is still
                // null, so the hiding holds again once that call returns.
                Assert.Contains(uow.ActionsRepository.GetSoftDeletedActions(), a => a.Id == id);
                Assert.Null(uow.ActionsRepository.GetActionForExecution(id));
            }
        }

        [Fact]
        public void AppLockIsGrantedOnceAndRefusedToASecondHolderUntilReleased()
        {
            string resource = "cleanup-" + Run;
            // TryAcquire returns null while another holder has the lock; disposing the holder
            // releases it, so the later acquire succeeds.
            using (var first = DatabaseAppLock.TryAcquire(resource))
            {
                Assert.NotNull(first);
                Assert.Null(DatabaseAppLock.TryAcquire(resource));
            }
            using (var again = DatabaseAppLock.TryAcquire(resource))
                Assert.NotNull(again);
        }
    }
}
