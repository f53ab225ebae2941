namespace zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations
{
    /// <summary>
    /// Names of the events the aggregation actions log at the start and end of their work.
    /// </summary>
    public static class StatItemEvents
    {
        public const string CALCULTION_INITIALIZATION_STARTED = "Calculation initialization started";
        public const string CALCULTION_INITIALIZATION_ENDED = "Calculation initialization ended";
        public const string CALCULATION_RECREATION_STARTED = "Calculation recreation started";
        public const string CALCULATION_RECREATION_FINISHED = "Calculation recreation finished";
    }

    /// <summary>
    /// Names of the counters the aggregation actions log while they run.
    /// </summary>
    public static class StatItemCounters
    {
        /// <summary>
        /// The number of source values stored so far by an init.
        /// </summary>
        public const string CALC_VALUES_DOWNLOADED = "Calculation values downloaded";
    }

    /// <summary>
    /// Names of the events the aggregation delete, disable and soft-delete actions log.
    /// </summary>
    public static class AggregationTelemetryEvents
    {
        public const string AggregationActionStart = "Aggregation action start";
        public const string AggregationActionEnd = "Aggregation action end";
    }
}
