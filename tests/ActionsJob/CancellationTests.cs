/*
 * Stores three RunTriggeredAction rows, registers a cancellation token for each in
 * ActionsCancellationManager, then runs CancellationChecker.CheckRunningActions as instance 'me'
 * and checks which tokens were cancelled. Both instances send a heartbeat first, and the claims
 * come after Save, because TryClaim takes the ids the save assigns. ActionsCancellationManager is
 * used through static calls, so the finally block removes all three tokens whatever the outcome.
 */
using System;
using System.Linq;
using Xunit;
using zenririx.SPNotifications.ActionsWebJob;
using zenririx.SPNotifications.ActionsWebJob.ActionsCancellation;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TimerJobsHeartbeat;

namespace zenririx.Tests.ActionsJob
{
    /// <summary>
    /// Part 004's cancellation check, as Functions.Run calls it before taking new actions, against the SQL Server
    /// stand-in: of the actions this process runs, those deleted meanwhile or claimed by another instance are
    /// cancelled, the ones still held by this instance go on.
    /// </summary>
    public class CancellationTests
    {
        [Fact]
        public void RunningActionsDeletedOrClaimedElsewhereAreCancelled()
        {
            // A random eight-character suffix keeps the instance names and action keys unique to
            // this run, so instances and actions from other tests don't mix in.
            string run = Guid.NewGuid().ToString("N").Substring(0, 8), me = "me-" + run, other = "other-" + run;
            int kept, deleted, takenOver;
            using (var uow = new UnitOfWork())
            {
                uow.TimerJobsHeartbeatRepository.UpdateHeartbeat(me, JobType.Actions);
                uow.TimerJobsHeartbeatRepository.UpdateHeartbeat(other, JobType.Actions);
                var actions = new[] { "kept", "deleted", "taken" }
                    .Select(name => uow.ActionsRepository.Add(Guid.NewGuid(), ActionType.RunTriggeredAction, new[] { name + "-" + run }, name + "-" + run))
                    .ToList();
                uow.Save();
                kept = actions[0].Id; deleted = actions[1].Id; takenOver = actions[2].Id;
                // kept and deleted are claimed by 'me' and takenOver by 'other'. deleted is then
                // soft-deleted while 'me' still holds it.
                uow.ActionsRepository.TryClaim(kept, me, 5);
                uow.ActionsRepository.TryClaim(deleted, me, 5);
                uow.ActionsRepository.TryClaim(takenOver, other, 5);
                uow.ActionsRepository.SoftDelete(uow.ActionsRepository.GetByID(deleted));
                uow.Save();
            }

            var keptToken = ActionsCancellationManager.AddActionCancellation(kept, ActionType.RunTriggeredAction);
            var deletedToken = ActionsCancellationManager.AddActionCancellation(deleted, ActionType.RunTriggeredAction);
            var takenOverToken = ActionsCancellationManager.AddActionCancellation(takenOver, ActionType.RunTriggeredAction);
            try
            {
                // The check is run from me's side: kept is still its own and goes on, deleted is
                // gone, and takenOver is held by other.
                CancellationChecker.CheckRunningActions(me);

                Assert.False(keptToken.IsCancellationRequested);
                Assert.True(deletedToken.IsCancellationRequested);
                Assert.True(takenOverToken.IsCancellationRequested);
            }
            finally
            {
                ActionsCancellationManager.RemoveActionCancellation(kept);
                ActionsCancellationManager.RemoveActionCancellation(deleted);
                ActionsCancellationManager.RemoveActionCancellation(takenOver);
            }
        }
    }
}
