using System;

namespace zenririx.Common.ServiceData.Calculations
{
    /// <summary>
    /// A user error recorded for a configuration, as the API lists them.
    /// </summary>
    public class ErrorModel
    {
        public int Id { get; set; }

        public string Message { get; set; }

        public DateTime Date { get; set; }

        public string CorrelationId { get; set; }
    }
}
