// Namespaces that files of 004's namespaced tree import with a using directive while using nothing
// from them (the importing file is named beside each). Declaring them lets those directives resolve.

// TriggeredActionCamlConfiguration
namespace zenririx.SPApps.Common.CamlQuery.Delimiters
{
}

// TriggeredActionCamlConfiguration
namespace zenririx.SPApps.Common.CamlQuery.Orderings
{
}

// TriggeredActionCamlConfiguration
namespace zenririx.SPApps.Common.CamlQuery.Queries
{
}

// TriggeredActionCamlConfiguration
namespace zenririx.SPNotifications.Common.CAML
{
}

// TriggeredActionCamlConfiguration
namespace zenririx.SPNotifications.Common.ListExtensions
{
}

// TriggeredActionsChangeLogManager
namespace zenririx.SPApps.Common.CamlQuery.Managers
{
}

// TriggeredActionsChangeLogManager
namespace zenririx.SPNotifications.Common.Database
{
}

// GenericChangeLogManager
namespace zenririx.SPNotifications.ActionsWebJob.Actions.Expressions.Factories
{
}

// GenericChangeLogManager
namespace zenririx.SPNotifications.ActionsWebJob.Actions.Listener
{
}

// BaseDeleteCalculatedExpressionAction
namespace zenririx.SPNotifications.ActionsWebJob.Common
{
}

// RecalculateCEActionConfiguration
namespace zenririx.SPNotifications.ActionsWebJob.Enums
{
}

// BaseDeleteAggregationAction (the namespaces it imports, declared by their innermost names; its
// 'WebJob.Actions...' import is relative to zenririx.SPNotifications)
namespace zenririx.SPNotifications.Actions.Aggregations.Calculations.Providers
{
}

namespace zenririx.SPNotifications.Actions.Aggregations.Interfaces
{
}

namespace zenririx.SPNotifications.Actions.Common.DataObjects
{
}

namespace zenririx.SPNotifications.Actions.Definitions.Base.Exceptions
{
}

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Helpers
{
}

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Versions
{
}

namespace zenririx.SPNotifications.ActionsWebJob.Actions.WebHooks.ExpressionValidation.ValidatorProviders
{
}

namespace zenririx.SPNotifications.ActionsWebJob.Diagnostic
{
}

namespace zenririx.SPNotifications.Common.Expressions.CalculatedColumns.Validators
{
}

namespace zenririx.SPNotifications.Common.Expressions.HyperLinks.Interfaces
{
}

namespace zenririx.SPNotifications.Common.Interfaces
{
}

namespace zenririx.SPNotifications.Common.Values
{
}

namespace zenririx.SPNotifications.DataAccess.Entities.DataSourceExpressions
{
}

namespace zenririx.SPNotifications.DataProviders
{
}

namespace zenririx.SPNotifications.Entities.Aggregations
{
}

namespace zenririx.SPNotifications.Entities.WebHooks
{
}

namespace zenririx.SPNotifications.WebJob.Actions.Aggregations.Calculations.Providers
{
}

// TriggeredActionsActionExecutingConfigRunner
namespace zenririx.SPApps.Common.ServerAPI.Connectors
{
}

namespace zenririx.SPApps.Common.CamlQuery.Views
{
}

namespace zenririx.SPNotifications.DataAccess.Repository
{
}
