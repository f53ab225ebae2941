using System;
using System.ComponentModel;
using System.Configuration;
using System.Timers;
using System.ServiceProcess;

using log4net;

using Quartz.Impl;

using zenririx.Common.Queue.Managers.MSMQ;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.SAWebJob;

namespace zenririx.SPNotifications.SAWebJob.SP2019
{
    public class SAWebJobService : ServiceBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SAWebJobService));
        private readonly object _runLock = new object();
        private const string PriorityQueueName = "priority";
        private readonly TimeSpan _receiveTimeout = TimeSpan.FromSeconds(1);
        private MsmqQueueManager[] _queueManagers;
        private Timer _timer;
        private IContainer components;

        public SAWebJobService()
        {
            InitializeComponent();
            this.CanShutdown = true;
        }

        protected override void OnStart(string[] args)
        {
            // Builds and starts the Quartz scheduler from appSettings (the quartz.* keys).
            Functions.Init().GetAwaiter().GetResult();

            // The queue the API sends the scheduled actions' add, delete, disable and run commands to, and the queue
            // "priority" that Functions puts a failed message on again (with ErrorsCount + 1).
            var queueName = ConfigurationManager.AppSettings["QueueName"];
            _queueManagers = new[] { new MsmqQueueManager(queueName), new MsmqQueueManager(PriorityQueueName) };
            Log.Info($"Scheduler started; receiving from queues {queueName} and {PriorityQueueName}");

            _timer = new Timer(1000);
            // One-shot timer, re-armed after each run, so runs never overlap.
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
            // Nulling the timer ends the receive loop and keeps RunJob from re-arming it.
            _timer = null;
            timer?.Stop();
            // Waits for the message in hand to be processed.
            lock (_runLock)
            {
                timer?.Dispose();
            }
            // Waits for the scheduled actions running now.
            foreach (var scheduler in new StdSchedulerFactory().GetAllSchedulers().GetAwaiter().GetResult())
            {
                scheduler.Shutdown(true).GetAwaiter().GetResult();
            }
            Log.Info("Stopped zenririx Scheduled Actions Job");
            // On Mono the queue's (RabbitMQ) connection threads would keep the process running once mono-service,
            // right after OnStop, has removed its lock file: the process is ended shortly after.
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
                    foreach (var queueManager in _queueManagers)
                    {
                        while (_timer != null)
                        {
                            var item = queueManager.Receive(_receiveTimeout);
                            if (item == null)
                            {
                                break;
                            }

                            Log.Info($"Message {item.Id} received");
                            // Functions logs a failed message and puts it on the queue "priority" itself.
                            Functions.ProcessQueueMessage(item.Body).GetAwaiter().GetResult();
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Receiving from the queue failed", e);
                    TelemetryLogger.TrackException(e);
                }
                finally
                {
                    var timer = _timer;
                    if (timer != null)
                    {
                        timer.Interval = 500;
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
            this.ServiceName = "SAWebJob";
        }
    }
}
