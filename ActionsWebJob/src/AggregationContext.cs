/*
 * Plain state holder with no validation: each field is read and written only through its Get/Set
 * pair. A reference stays null until its setter is called, so the aggregation, repository and
 * logger must be set before a caller reads them.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Items;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values;
using zenririx.SPNotifications.DataAccess.Repositories.ListValues;

/// <summary>
/// Holds the aggregation, repository and logger that a value manager works with.
/// </summary>
internal sealed partial class AggregationContext
{
    private Aggregation aggregation;

    /// <summary>
    /// Starts as false through the constructor; only SetIsActive changes it afterwards.
    /// </summary>
    private bool isActive;

    private IValuesRepository valuesRepository;

    private ILogger logger;

    internal AggregationContext()
    {
        SetIsActive(false);
    }

    public Aggregation GetAggregation()
    {
        return aggregation;
    }

    public void SetAggregation(Aggregation value)
    {
        aggregation = value;
    }

    public bool GetIsActive()
    {
        return isActive;
    }

    public void SetIsActive(bool value)
    {
        isActive = value;
    }

    public IValuesRepository GetValuesRepository()
    {
        return valuesRepository;
    }

    public void SetValuesRepository(IValuesRepository value)
    {
        valuesRepository = value;
    }

    public ILogger GetLogger()
    {
        return logger;
    }

    /// <summary>
    /// Accepts null; nothing here checks the value.
    /// </summary>
    public void SetLogger(ILogger value)
    {
        logger = value;
    }
}
