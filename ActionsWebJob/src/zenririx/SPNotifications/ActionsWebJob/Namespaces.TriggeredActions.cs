// Namespaces that files of 004's namespaced tree import with a using directive while using nothing
// from them (the importing file is named beside each), as in Namespaces.cs. Declaring them lets those
// directives resolve.

// RunTriggeredAction
namespace zenririx.SPNotifications.Common.TriggeringActions.Exceptions
{
}

// RunTriggeredAction
namespace zenririx.SPApps.Common.ServerExpressions.Expressions
{
}
