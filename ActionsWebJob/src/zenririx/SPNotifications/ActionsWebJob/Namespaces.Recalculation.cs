// Namespaces that the recalculation actions of 004 import with a using directive while using nothing
// from them (the importing file is named beside each). Declaring them lets those directives resolve.

// RecalculateBaseAction
namespace zenririx.Common.Extensions
{
}

// RecalculateCalculatedExpressionAction
namespace zenririx.SPApps.Common.CamlQuery.CAML.BaseQuery
{
}

// RecalculateCalculatedExpressionAction
namespace zenririx.SPNotifications.ActionsWebJob.Actions.Expressions.ValueProviders
{
}

// RecalculateCalculatedExpressionAction
namespace zenririx.SPApps.Common.CamlQuery.CAML.Blocks
{
}

// RecalculateCalculatedExpressionAction
namespace zenririx.SPApps.Common.CamlQuery.Operations
{
}

// RecalculateCalculatedExpressionAction
namespace zenririx.SPApps.Common.CamlQuery.CAML.FieldRefs
{
}

// RecalculateCalculatedExpressionAction
namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.CAML.CamlExpressionConverters
{
}

// RecalculateCalculatedExpressionAction
namespace zenririx.SPApps.Common.CamlQuery.CAML.ListCondition
{
}

// RecalculateCalculatedExpressionAction
namespace zenririx.SPApps.Common.CamlQuery.CAML.ListQuery
{
}

// RecalculateMetadataTargetAction
namespace zenririx.SPNotifications.DataAccess.Entities.ChangeLogs
{
}

// RecalculateMetadataTargetAction
namespace zenririx.SPNotifications.DataAccess.Entities.Workflows
{
}
