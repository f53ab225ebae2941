// Namespaces that files import with a using directive while using nothing from them. Declaring
// them lets those directives resolve. Importers: 004 Actions/BaseAction.cs (Exceptions.AppException);
// 010 CalculatedExpressionMessagesCleaner.cs (Logger.ComponentLogger); 019
// LoopListItemsBatchValueLoader.cs (RetryPolicyUtils); 003 AddScheduledAction.cs (Extensions.Context);
// 007 NotificationsMailSender.cs (Http.Configuration).
namespace zenririx.SPApps.Common.ServerUtilities.Exceptions.AppException
{
}

namespace zenririx.SPApps.Common.ServerUtilities.Logger.ComponentLogger
{
}

namespace zenririx.SPApps.Common.ServerUtilities.RetryPolicyUtils
{
}

namespace zenririx.SPApps.Common.ServerUtilities.Extensions.Context
{
}

namespace zenririx.SPApps.Common.ServerUtilities.Http.Configuration
{
}
