/*
 * Runs the job as a service on a one-shot timer: OnStart arms a timer that fires after one second,
 * and each tick calls Functions.OnStart once, then Functions.Run, sending any exception to
 * telemetry. The finally block re-arms the timer at two seconds, so each run ends before the next
 * is scheduled. OnStop and OnShutdown drop the timer, then call Functions.OnStop.
 */
using System;
using System.ComponentModel;
using System.Timers;
using System.ServiceProcess;

using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob;

namespace zenririx.SPNotifications.ActionsWebJob.SP2019
{
    public class ActionsWebJobService : ServiceBase
    {
        private Timer _timer;
        /// <summary>
        /// Gap between the end of one run and the next; only the first run uses OnStart's 1000 ms.
        /// </summary>
        private readonly double _intervalInMilliseconds = 2000;
        /// <summary>
        /// Guards Functions.OnStart so it precedes the first Functions.Run.
        /// </summary>
        private bool _jobStarted;
        private IContainer components;

        public ActionsWebJobService()
        {
            InitializeComponent();
            this.CanShutdown = true;
        }

        public void StartDebug()
        {
            this.OnStart(null);
        }

        protected override void OnStart(string[] args)
        {
            _timer = new Timer(1000);
            // One firing per Start; RunJob's finally block re-arms it.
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
            // With the timer null, a run still in progress won't restart it in its finally block.
            _timer = null;

            Functions.OnStop();

            // On Mono the RabbitMQ connection threads of a queue this process sent to (a disabled configuration's
            // message) keep the process alive: it is ended shortly after, when mono-service has removed its lock file.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // The background thread doesn't itself keep the process alive.
                new System.Threading.Thread(() => { System.Threading.Thread.Sleep(2000); Environment.Exit(0); }) { IsBackground = true }.Start();
            }
        }

        protected override void OnShutdown()
        {
            OnStop();
        }

        private void RunJob()
        {
            try
            {
                if (!_jobStarted)
                {
                    Functions.OnStart();
                    // Set only after Functions.OnStart returns, so a throwing start is retried on
                    // the next tick.
                    _jobStarted = true;
                }

                Functions.Run(Console.Out);
            }
            catch (Exception e)
            {
                TelemetryLogger.TrackException(e);
            }
            finally
            {
                // Must only call Start every iteration following the pattern listed in the remarks: https://msdn.microsoft.com/en-us/library/system.timers.timer.autoreset(v=vs.110).aspx
                if (_timer != null)
                {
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
            this.ServiceName = "Service1";
        }

    }
}
