// Namespaces that files of this part import with a using directive while using nothing from them.
// Declaring them lets those directives resolve. Importers: LoopVerification/AffectedModelManagers/Calculations/
// ListContainerAffectedModelManager.cs (Common.Utilities, Entities.Calculations, Entities.CalculationsSets,
// Entities.ShapingServices), CalculatedExpressionAffectedModelManager.cs (Entities.Calculations),
// Transfer/TransferProviderBase.cs (Repositories.Entity).
namespace zenririx.SPNotifications.Common.Utilities
{
}

namespace zenririx.SPNotifications.DataAccess.Entities.Calculations
{
}

namespace zenririx.SPNotifications.DataAccess.Entities.CalculationsSets
{
}

namespace zenririx.SPNotifications.DataAccess.Entities.ShapingServices
{
}

namespace zenririx.SPNotifications.DataAccess.Repositories.Entity
{
}

namespace zenririx.SPNotifications.Common.Extensions
{
}

namespace zenririx.Common.ServiceData.Exceptions
{
}

namespace zenririx.CSOM.Normalizers.Normalizers
{
}

namespace zenririx.SPNotifications.API.Storage.QueryModels
{
}

namespace zenririx.SPApps.Common.ServerExpressions.Executors
{
}

namespace zenririx.Common.SPAccessProvider.ContextProviders.Contexts
{
}

namespace zenririx.SPNotifications.Common.Expressions.Contexts
{
}

namespace zenririx.SPNotifications.API.Logger
{
}

namespace zenririx.SPApps.Common.ServerExpressions.Modifiers
{
}

namespace zenririx.Common.ServiceData.Help
{
}

namespace zenririx.SPNotifications.DataAccess.Connector
{
}

namespace zenririx.SPNotifications.WebJob.Conectors
{
}

namespace zenririx.SPApps.Common.ServerExpressions.Executors.Loggers
{
}
