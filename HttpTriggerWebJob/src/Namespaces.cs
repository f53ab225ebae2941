// Namespaces that files of this part import with a using directive while using nothing from them.
// Declaring them lets those directives resolve. Importers: zenririx/SPNotifications/HttpTriggerWebJob/
// Functions.cs (ActionsStorages, ListProvider, TokenTranslatorsProviders of ServerActions).
namespace zenririx.SPApps.Common.ServerActions.ActionsStorages
{
}

namespace zenririx.SPApps.Common.ServerActions.ListProvider
{
}

namespace zenririx.SPApps.Common.ServerActions.TokenTranslatorsProviders
{
}
