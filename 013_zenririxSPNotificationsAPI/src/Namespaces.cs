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
