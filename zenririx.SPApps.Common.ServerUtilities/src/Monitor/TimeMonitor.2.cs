/*
 * Measures elapsed time between Start and Finish using UTC timestamps, and exposes both timestamps
 * and a running flag. Start sets only the start stamp and Finish sets only the finish stamp.
 */
using System;

namespace zenririx.SPApps.Common.ServerUtilities.Monitor
{
    public class TimeMonitor
    {
        private DateTime _start;
        private DateTime _finish;
        private bool _isRunning = false;

        public TimeMonitor()
        {
        }

        private DateTime GetStart() { return _start; }
        private void SetStart(DateTime value) { _start = value; }
        private DateTime GetFinish() { return _finish; }
        private void SetFinish(DateTime value) { _finish = value; }

        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
        }

        private void SetRunning(bool value) { _isRunning = value; }

        public void Start()
        {
            SetStart(DateTime.UtcNow);
            SetRunning(true);
        }

        public void Finish()
        {
            SetFinish(DateTime.UtcNow);
            SetRunning(false);
        }

        public int GetTotalInSeconds()
        {
            // Fractions are truncated, so 2.9 seconds gives 2. Both stamps begin as
            // DateTime.MinValue. If this is read after a second Start but before its Finish, the
            // earlier finish stamp is used.
            return (int)(GetFinish() - GetStart()).TotalSeconds;
        }

        public DateTime GetStartTime()
        {
            return GetStart();
        }

        public DateTime GetFinishTime()
        {
            return GetFinish();
        }
    }
}
