// Namespaces that files of this part import with a using directive while using nothing from them
// (ScheduledActionDTO.cs, BaseRequest.cs). Declaring them lets those directives resolve.
namespace zenririx.Common.ServiceData.TriggeringActions.TriggeringHistoryActions
{
}

namespace zenririx.Common.ServiceData.TriggeringActions.TriggeringSharedActions
{
}

namespace zenririx.SPApps.Common.Enums.FunctionsPlaceholder
{
}
