using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values;

/// <summary>
/// Holds the aggregation, its values repository and the logger for one aggregation run.
/// </summary>
internal sealed class AggregationContext
{
    private Aggregation _aggregation;
    private bool _enabled;
    private IValuesRepository _valuesRepository;
    private ILogger _logger;

    /// <summary>
    /// Disabled by default. The other members stay null until they are set.
    /// </summary>
    internal AggregationContext()
    {
        this.SetEnabled(false);
    }

    public Aggregation GetAggregation()
    {
        return _aggregation;
    }

    public void SetAggregation(Aggregation aggregation)
    {
        _aggregation = aggregation;
    }

    public bool IsEnabled()
    {
        return _enabled;
    }

    public void SetEnabled(bool enabled)
    {
        _enabled = enabled;
    }

    public IValuesRepository GetValuesRepository()
    {
        return _valuesRepository;
    }

    public void SetValuesRepository(IValuesRepository valuesRepository)
    {
        _valuesRepository = valuesRepository;
    }

    public ILogger GetLogger()
    {
        return _logger;
    }

    public void SetLogger(ILogger logger)
    {
        _logger = logger;
    }
}
