using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Timers;
using System.ServiceProcess;

using log4net;

using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;

namespace zenririx.SPNotifications.CleanUpWebJob.SP2019
{
    public class CleanUpWebJobService : ServiceBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CleanUpWebJobService));
        private readonly object _runLock = new object();
        private Timer _timer;
        private double _intervalInMilliseconds;
        private IContainer components;

        public CleanUpWebJobService()
        {
            InitializeComponent();
            this.CanShutdown = true;
        }

        protected override void OnStart(string[] args)
        {
            // Minutes between the end of one run and the start of the next (a missing setting: once an hour).
            var minutes = ConfigurationManager.AppSettings["CleanUpIntervalInMinutes"];
            _intervalInMilliseconds = TimeSpan.FromMinutes(string.IsNullOrEmpty(minutes) ? 60 : double.Parse(minutes, CultureInfo.InvariantCulture)).TotalMilliseconds;
            Log.Info($"Running the clean-up jobs every {_intervalInMilliseconds / 60000} minutes");

            _timer = new Timer(1000);
            // One-shot timer: RunJob re-arms it, so runs never overlap.
            _timer.AutoReset = false;
            _timer.Elapsed += delegate (object sender, ElapsedEventArgs e)
            {
                RunJob();
            };
            _timer.Start();
        }

        protected override void OnStop()
        {
            var timer = _timer;
            // Nulling the timer keeps RunJob from re-arming it.
            _timer = null;
            timer?.Stop();
            // Waits for a run in progress.
            lock (_runLock)
            {
                timer?.Dispose();
            }
            Log.Info("Stopped zenririx CleanUp Job");
            // On Mono the queue's (RabbitMQ) connection threads, opened when a job queues a message, would keep
            // the process running once mono-service, right after OnStop, has removed its lock file.
            if (Type.GetType("Mono.Runtime") != null)
            {
                new System.Threading.Thread(() => { System.Threading.Thread.Sleep(2000); Environment.Exit(0); }) { IsBackground = true }.Start();
            }
        }

        protected override void OnShutdown()
        {
            OnStop();
        }

        private void RunJob()
        {
            lock (_runLock)
            {
                try
                {
                    Log.Info("Run started");
                    var writer = new StringWriter();
                    Functions.Run(writer);
                    // Functions writes only the failure that ended a run; its events go to the telemetry log.
                    if (writer.ToString().Length > 0)
                    {
                        Log.Error(writer.ToString());
                    }
                    Log.Info("Run finished");
                }
                catch (Exception e)
                {
                    Log.Error("Run failed", e);
                    TelemetryLogger.TrackException(e);
                }
                finally
                {
                    var timer = _timer;
                    if (timer != null)
                    {
                        timer.Interval = _intervalInMilliseconds;
                        timer.Start();
                    }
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
            this.ServiceName = "CleanUpWebJob";
        }
    }
}
