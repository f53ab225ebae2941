/*
 * Runs the HTTP-trigger job as a Windows service. OnStart arms a timer whose first tick comes
 * after 1 s and calls RunJob. RunJob calls Functions.OnStart once, then Functions.Run on every
 * tick, passing a TextWriter that forwards to log4net, and afterwards re-arms the timer for 2 s.
 * OnStop, also used on system shutdown, tears the timer down and then calls Functions.OnStop.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Timers;
using System.ServiceProcess;

using log4net;

using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.HttpTriggerWebJob;

namespace zenririx.SPNotifications.HttpTriggerWebJob.SP2019
{
    public class HttpTriggerWebJobService : ServiceBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HttpTriggerWebJobService));
        private Timer _timer;
        private readonly double _intervalInMilliseconds = 2000;
        private bool _jobStarted;
        private readonly TextWriter _log = new LogWriter();
        private IContainer components;

        public HttpTriggerWebJobService()
        {
            InitializeComponent();
            // With CanShutdown set, the service control manager calls OnShutdown when the machine
            // shuts down, and that takes the same path as a normal stop.
            this.CanShutdown = true;
        }

        protected override void OnStart(string[] args)
        {
            _timer = new Timer(1000);
            // One-shot timer: RunJob re-arms it, so runs never overlap. Each run claims one waiting request, which
            // runs in the background.
            _timer.AutoReset = false;
            _timer.Elapsed += delegate (object sender, ElapsedEventArgs e)
            {
                RunJob();
            };
            _timer.Start();
        }

        protected override void OnStop()
        {
            _timer?.Stop();
            _timer?.Dispose();
            // Nulling the timer keeps RunJob from re-arming it after stop.
            _timer = null;

            Functions.OnStop();
            Log.Info("Stopped zenririx HTTP Trigger Job");
        }

        protected override void OnShutdown()
        {
            OnStop();
        }

        private void RunJob()
        {
            try
            {
                // _jobStarted is set only after Functions.OnStart returns, so an OnStart that
                // throws is tried again on the next tick.
                if (!_jobStarted)
                {
                    Functions.OnStart();
                    _jobStarted = true;
                }

                Functions.Run(_log);
            }
            catch (Exception e)
            {
                // A failure is logged and sent to telemetry but never ends the loop: the finally
                // block still re-arms the timer.
                Log.Error("Run failed", e);
                TelemetryLogger.TrackException(e);
            }
            finally
            {
                if (_timer != null)
                {
                    // The first run starts 1000 ms after OnStart; every later run starts 2000 ms
                    // after the previous one has ended, because the interval is only counted from
                    // this restart.
                    _timer.Interval = _intervalInMilliseconds;
                    _timer.Start();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "HttpTriggerWebJob";
        }

        /// <summary>The writer Functions.Run reports to: each message goes to the job's log.</summary>
        private sealed class LogWriter : TextWriter
        {
            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char value) => Write(value.ToString());

            /// <summary>
            /// Both Write overrides end here: a null, empty or whitespace-only value logs nothing,
            /// and other values lose trailing whitespace, such as a line break, before being logged
            /// at Info level.
            /// </summary>
            public override void Write(string value)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    Log.Info(value.TrimEnd());
                }
            }
        }
    }
}
