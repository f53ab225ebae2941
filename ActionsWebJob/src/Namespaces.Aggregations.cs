// Namespaces that 004's aggregation files (NumberAggregationQuery.cs, AggregationContext.cs) import with a using directive
// while using nothing from them. Declaring them lets those directives resolve (as 002's Namespaces.cs).
namespace zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations
{
}

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common
{
}

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.ValueProviders
{
}

// AggregationContext.cs imports it; 011 has no such folder (the values repositories are under .Values).
namespace zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Items
{
}
