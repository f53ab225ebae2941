/*
 * Runs SAWebJob as a real process under mono-service from a temporary copy of its build folder and
 * follows one failing message through its retries. Both queues are drained first, and the message
 * is sent with ErrorsCount 8. The test then polls the job's log files until the expected failures
 * and receptions appear or 60 seconds pass. The finally block stops the service by the pid in its
 * lock file and waits for that file to go.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using zenririx.Common.Queue.Managers.MSMQ;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.SAWebJob;
using zenririx.SPNotifications.SAWebJob.QueueMessages;
using zenririx.SPNotifications.SAWebJob.QueueMessages.QueueMessageHandlers;

namespace zenririx.Tests.ScheduledActions
{
    /// <summary>
    /// SAWebJob as mono-service runs it, from its shipped config (a copy of its build folder): a message whose run fails
    /// is put on the queue "priority" with one more error, comes back to the job from there, and is dropped at 10.
    /// </summary>
    [Collection("ScheduledActionsQueue")]
    public class SAWebJobRetryTests
    {
        [Fact]
        public void AFailedMessageComesBackFromPriorityUntilItHasFailedTenTimes()
        {
            var queues = new[] { new MsmqQueueManager("skybowssscheduledactionsqueue"), new MsmqQueueManager("priority") };
            foreach (var queue in queues)
                while (queue.Receive(TimeSpan.FromMilliseconds(300)) != null) { }
            var bin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../programs/SAWebJob/bin/Debug/net48");
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sawebjob-" + Guid.NewGuid().ToString("N"))).FullName;
            // Log files are left out, so output from earlier runs is not counted.
            foreach (var file in Directory.GetFiles(bin).Where(f => !f.EndsWith(".log")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));

            // A run command whose action id is no id fails in the handler; it has failed 8 times already.
            var marker = Guid.NewGuid().ToString("N");
            new QueueMessageSender("skybowssscheduledactionsqueue").AddToQueue(new ScheduledActionsQueueMessage
            {
                MessageHandler = new ScheduledActionMessageHandler { ActionType = ScheduledActionsActionType.RunScheduledAction },
                MessageData = new Dictionary<string, object> { { MessageAttribues.ActionId, "no-id-" + marker } },
                ErrorsCount = 8
            });

            var lockFile = Path.Combine(dir, "SAWebJob.lock");
            // -l names the lock file the pid is read from later, and -d the working directory. The
            // launcher returns while the job keeps running until it is killed below.
            Process.Start(new ProcessStartInfo("mono-service", $"-l:{lockFile} -d:{dir} SAWebJob.exe") { UseShellExecute = false, WorkingDirectory = dir }).WaitForExit();
            // Opens with ReadWrite sharing so the files can be read while the job writes them; a
            // file that is not there yet reads as empty.
            string Read(string name) { try { using (var s = new FileStream(Path.Combine(dir, name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) return new StreamReader(s).ReadToEnd(); } catch (IOException) { return ""; } }
            // Counts failure lines for this test's message only, found by the marker in its action
            // id.
            int Failures() => Read("telemetry.log").Split('\n').Count(l => l.Contains("queueItemMessage=") && l.Contains(marker));
            int Received() => Read("SAWebJob.log").Split('\n').Count(l => l.Contains("received"));
            try
            {
                // From 8 errors the message fails twice, at 8 and at 9, and is received three
                // times; on the third reception it has reached 10 and is dropped.
                for (var wait = Stopwatch.StartNew(); (Failures() < 2 || Received() < 3) && wait.Elapsed < TimeSpan.FromSeconds(60);)
                    Thread.Sleep(500);
                // The extra wait lets a wrong further failure or reception show up before the
                // counts are asserted.
                Thread.Sleep(3000);

                Assert.Equal(2, Failures());
                Assert.Equal(3, Received());
                // Nothing is left on priority after the drop.
                Assert.Null(queues[1].Receive(TimeSpan.FromMilliseconds(300)));
            }
            finally
            {
                // kill signals the pid mono-service wrote, and the loop waits up to 20 seconds for
                // the lock file to go, so the service has stopped before another test starts.
                var pid = int.Parse(File.ReadAllText(lockFile).Trim());
                Process.Start("kill", pid.ToString()).WaitForExit();
                for (var wait = Stopwatch.StartNew(); File.Exists(lockFile) && wait.Elapsed < TimeSpan.FromSeconds(20);)
                    Thread.Sleep(200);
            }
        }
    }
}
