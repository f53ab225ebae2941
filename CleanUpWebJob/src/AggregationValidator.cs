/*
 * Checks whether the SharePoint fields that an Aggregation configuration refers to exist, using
 * the Context and Configuration that its base class supplies.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;

internal sealed class AggregationValidator : ClientContextHolderBase<Aggregation>
{

    public AggregationValidator(Aggregation configuration) : base(configuration)
    {

    }

    /// <summary>
    /// Returns true as soon as any one field is found, because || short-circuits and later
    /// FieldExists lookups run only if earlier ones fail. The source column counts only when
    /// FunctionId is not 2.
    /// </summary>
    public override bool IsAvailable()
    {
        return Context.FieldExists(Configuration.TargetListUrl, Configuration.TargetColumnName) ||
                (Configuration.FunctionId != 2 && Context.FieldExists(Configuration.SourceListUrl, Configuration.SourceColumnName))
            || (!string.IsNullOrEmpty(Configuration.SourceLookupColumnName)
            && Context.FieldExists(Configuration.SourceListUrl, Configuration.SourceLookupColumnName));
    }

}
