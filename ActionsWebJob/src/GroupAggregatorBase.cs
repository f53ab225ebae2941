using System.Collections.Generic;
using System.Linq;
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects;

/// <summary>
/// Groups stored values by parent item so derived classes compute one aggregate per parent; the
/// grouping stays part of the query rather than running in memory.
/// </summary>
internal abstract class GroupAggregatorBase<T0> : IAggregationProcessor where T0 : zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values.BaseValue
{ 
    #region IAggregationProcessor

    public List<ItemAggregationValue> AggregateItems(System.Linq.IQueryable query)
    {
        // A query of a type derived from T0 is taken as it is (a count groups any values store):
        // LINQ to Entities casts no entity to a type outside the model.
        var values = query as IQueryable<T0> ?? query.Cast<T0>();

        var queryGroup = values.GroupBy(kp => kp.ParentItemId);

        return this.AggregateGroups(queryGroup);
    }

    protected abstract List<ItemAggregationValue> AggregateGroups(IQueryable<IGrouping<int, T0>> queryGroup);

    public virtual object GetResult()
    {
        return null;
    }

    /// <summary>
    /// A null value falls back to GetResult, which is null unless a derived class overrides it.
    /// </summary>
    public virtual object ProcessValue(object aggregationValue)
    {
        return aggregationValue != null ? aggregationValue : this.GetResult();
    }

    #endregion
}
