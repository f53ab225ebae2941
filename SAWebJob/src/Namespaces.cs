// Namespaces that files of this part import with a using directive while using nothing from them
// (the importing file is named beside each). Declaring them lets those directives resolve.

// ScheduledActionFactory.cs
namespace zenririx.SPNotifications.DataAccess.Helpers
{
}

// zenririx/SPNotifications/SAWebJob/ScheduledActionRunner.cs
namespace zenririx.SPApps.Common.ServerExpressions.TokensDataRetriving
{
}
