using System;

namespace zenririx.Common.ServiceData.Diagnostics
{
    /// <summary>
    /// One entry of a history log as shown to the user: its level, a message and a second line of
    /// additional information (time and duration).
    /// </summary>
    public class LogModel
    {
        public int Id { get; set; }

        public DateTime Date { get; set; }

        public LogType LogType { get; set; }

        public string Message { get; set; }

        public string AdditionalInfo { get; set; }
    }
}
