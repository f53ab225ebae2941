using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;

namespace zenririx.Tests.Common
{
    /// <summary>
    /// TelemetryLogger writes each event and exception as one line to the process's trace listeners.
    /// </summary>
    public class TelemetryLoggerTests
    {
        private static string Traced(Action write)
        {
            var output = new StringWriter();
            var listener = new TextWriterTraceListener(output);
            Trace.Listeners.Add(listener);
            try
            {
                write();
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            return output.ToString();
        }

        [Fact]
        public void WebJobStartAndFailedStopAreTracedWithJobAndInstance()
        {
            var text = Traced(() =>
            {
                TelemetryLogger.LogWebJobHeartbeat("ActionsWebJob", 2, instanceId: "instance-1");
                TelemetryLogger.LogWebJobShutdownFailed(new InvalidOperationException("db down"), "ActionsWebJob", instanceId: "instance-1");
            });

            Assert.Contains("| Event | WebJobHeartbeat | JobName=ActionsWebJob | InstanceId=instance-1", text);
            Assert.Contains("Count=2", text);
            Assert.Contains("| Exception | System.InvalidOperationException: db down", text);
            Assert.Contains(TelemetryLogger.EXC_SUMMARY_KEY + "=WebJobShutdownFailed", text);
        }

        [Fact]
        public void EntityLoggerSendsItsContextWithTheCallersProperties()
        {
            ILogger logger = new LoopLogger(new LoopLoggerData { ListIdentifier = "Tasks", WebUrl = "http://127.0.0.1/sites/a" });
            var info = new TelemetryInfo();
            info.Properties["ErrorMessage"] = "lookup failed";

            var text = Traced(() =>
            {
                logger.LogExeption(new Exception("boom"), info);
                logger.LogEvent("LoopDone");
            });

            Assert.Contains("ErrorMessage=lookup failed", text);
            Assert.Contains("| Event | LoopDone |", text);
            Assert.Equal(2, text.Split(new[] { "ListIdentifier=Tasks" }, StringSplitOptions.None).Length - 1);
        }
    }
}
