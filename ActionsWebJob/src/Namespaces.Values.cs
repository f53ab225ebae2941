// Namespaces that the top-level files of this part import with a using directive while using nothing
// from them. Declaring them lets those directives resolve. Importers: ChangeLogValueProvider.cs,
// CalculatedExpressionValues.cs.
namespace zenririx.PartnerPortal.Connectors.SharePointOnline.SharePoint.Extensions
{
}

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Calculations.DataObjects
{
}

namespace zenririx.SPNotifications.DataAccess.Entities.A1
{
}
