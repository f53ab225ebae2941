/*
 * Declares part of an aggregation context's state: an aggregation, a values repository, a logger
 * and an enabled flag that IsEnabled and SetEnabled read and write.
 */
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values;

internal sealed partial class AggregationContext
{
    private Aggregation _aggregation;
    /// <summary>
    /// Starts as false until SetEnabled is called.
    /// </summary>
    private bool _enabled;
    private IValuesRepository _valuesRepository;
    private ILogger _logger;

    public bool IsEnabled()
    {
        return _enabled;
    }

    public void SetEnabled(bool enabled)
    {
        _enabled = enabled;
    }
}
