// Namespaces that files import with a using directive while using nothing from them. Declaring
// them lets those directives resolve. Importers: ScheduledActionDTO.cs, BaseRequest.cs (this part);
// 002 SetFolderColorActionData.cs, 019 LinkPlaceHolderContext.cs, ActionsOutput.cs (Actions);
// 013 TriggeredActionsConfigurationManager.cs, 002 AddUsersToSiteAction.cs (Exceptions);
// 013 CalculationsController.cs (Help); 004 RecalculateMetadataTargetAction.cs (SPGeneric);
// 019 PlaceHolderContext.cs (Calculations.Expressions).
namespace zenririx.Common.ServiceData.TriggeringActions.TriggeringHistoryActions
{
}

namespace zenririx.Common.ServiceData.TriggeringActions.TriggeringSharedActions
{
}

namespace zenririx.SPApps.Common.Enums.FunctionsPlaceholder
{
}

namespace zenririx.Common.ServiceData.Actions
{
}

namespace zenririx.Common.ServiceData.Exceptions
{
}

namespace zenririx.Common.ServiceData.Help
{
}

namespace zenririx.Common.ServiceData.SPGeneric
{
}

namespace zenririx.Common.ServiceData.Calculations.Expressions
{
}
