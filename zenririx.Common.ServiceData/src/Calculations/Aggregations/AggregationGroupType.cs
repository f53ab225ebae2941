namespace zenririx.Common.ServiceData.Calculations.Aggregations
{
    /// <summary>
    /// Aggregationg type when not empty result is requested
    /// </summary>
    public enum AggregationGroupType
    {
        /// <summary>
        /// Not number operations
        /// </summary>
        NotNumberOperations,
        /// <summary>
        /// Both number and not number operations
        /// </summary>
        AllOperations
    }
}
