// Namespaces that files of 002 (and 019 files in 002 namespaces) import with a using directive while
// using nothing from them. Declaring them lets those directives resolve.
namespace zenririx.CSOM.CAML
{
}

namespace zenririx.CSOM.Extensions
{
}

namespace zenririx.Common.ServiceData.AppData
{
}

namespace zenririx.Common.ServiceData.Data
{
}

namespace zenririx.Common.ServiceData.Data.Request
{
}

namespace zenririx.Common.ServiceData.Services
{
}

namespace zenririx.Common.ServiceData.Services.Enums
{
}

namespace zenririx.Graph
{
}

namespace zenririx.PartnerPortal.Connectors.Dataverse
{
}

namespace zenririx.PartnerPortal.Connectors.Entities
{
}

namespace zenririx.PartnerPortal.Connectors.Helpers
{
}

namespace zenririx.PartnerPortal.Connectors.Models
{
}

namespace zenririx.PartnerPortal.Connectors.Models.SharePoint
{
}

namespace zenririx.PartnerPortal.Connectors.Rest
{
}

namespace zenririx.PartnerPortal.Shared.MessageConstants
{
}

namespace zenririx.SPApps.Common.CamlQuery.Mapping
{
}

namespace zenririx.SPApps.Common.CamlQuery.Mapping.ContentType
{
}

namespace zenririx.SPApps.Common.CamlQuery.Mapping.List
{
}

namespace zenririx.SPApps.Common.CamlQuery.Util
{
}

namespace zenririx.SPApps.Common.Components
{
}

namespace zenririx.SPApps.Common.Components.ServerComponents
{
}

namespace zenririx.SPApps.Common.SPExpressions
{
}

namespace zenririx.SPApps.Common.ServerAPI.Actions
{
}

namespace zenririx.SPApps.Common.ServerAPI.AppData
{
}

namespace zenririx.SPApps.Common.ServerAPI.App_Instance
{
}

namespace zenririx.SPApps.Common.ServerAPI.Authentication
{
}

namespace zenririx.SPApps.Common.ServerAPI.Authentication.Security
{
}

namespace zenririx.SPApps.Common.ServerAPI.HttpTrigger
{
}

namespace zenririx.SPApps.Common.ServerAPI.Logging
{
}

namespace zenririx.SPApps.Common.ServerAPI.Providers
{
}

namespace zenririx.SPApps.Common.ServerAPI.Providers.SPService
{
}

namespace zenririx.SPApps.Common.ServerAPI.Sharepoint
{
}

namespace zenririx.SPApps.Common.ServerAPI.TransferToolAPI
{
}

namespace zenririx.SPApps.Common.ServerAPI.TransferToolAPI.CopyUtility
{
}

namespace zenririx.SPApps.Common.ServerActions.ActionException
{
}

namespace zenririx.SPApps.Common.ServerActions.ActionResult
{
}

namespace zenririx.SPApps.Common.ServerActions.Actions.AddPnPFolderPermissions
{
}

namespace zenririx.SPApps.Common.ServerActions.Actions.Autodesk.Services.Api.Models
{
}

namespace zenririx.SPApps.Common.ServerActions.Actions.Common.Httpclient
{
}

namespace zenririx.SPApps.Common.ServerActions.Actions.Common.Utilities
{
}

namespace zenririx.SPApps.Common.ServerActions.Actions.CreateListItem
{
}

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DataProviders
{
}

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Expression
{
}

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Variable
{
}

namespace zenririx.SPApps.Common.ServerActions.Actions.IncreaseCounter
{
}

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Tag.GetTagDefinition
{
}

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Utilities
{
}

namespace zenririx.SPApps.Common.ServerActions.Actions.LoopUntil
{
}

namespace zenririx.SPApps.Common.ServerActions.Actions.MultiItemCommon
{
}

namespace zenririx.SPApps.Common.ServerActions.Actions.ReadManageUserInfo
{
}

namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon.Constants
{
}

namespace zenririx.SPApps.Common.ServerActions.AdditionalData
{
}

namespace zenririx.SPApps.Common.ServerActions.Common.ExcelImport
{
}

namespace zenririx.SPApps.Common.ServerActions.Common.Extensions
{
}

namespace zenririx.SPApps.Common.ServerActions.Common.Utilities
{
}

namespace zenririx.SPApps.Common.ServerActions.Configurations
{
}

namespace zenririx.SPApps.Common.ServerActions.DAPI
{
}

namespace zenririx.SPApps.Common.ServerActions.DataManagement
{
}

namespace zenririx.SPApps.Common.ServerActions.Exceptions
{
}

namespace zenririx.SPApps.Common.ServerActions.Extentions
{
}

namespace zenririx.SPApps.Common.ServerActions.Forms
{
}

namespace zenririx.SPApps.Common.ServerActions.Helpers
{
}

namespace zenririx.SPApps.Common.ServerActions.Http
{
}

namespace zenririx.SPApps.Common.ServerActions.Outputs
{
}

namespace zenririx.SPApps.Common.ServerActions.PropertyDefaultValues
{
}

namespace zenririx.SPApps.Common.ServerActions.PropertyDefaultValues.Workflows
{
}

namespace zenririx.SPApps.Common.ServerActions.Validators
{
}

namespace zenririx.SPApps.Common.ServerExpressions.Helpers
{
}

namespace zenririx.SPApps.Common.ServerExpressions.Processor
{
}

namespace zenririx.SPApps.Common.ServerServices
{
}

namespace zenririx.SPApps.Common.ServerUtilities.Device
{
}

namespace zenririx.SPApps.Common.ServerUtilities.Email
{
}

namespace zenririx.SPApps.Common.ServerUtilities.Serialization
{
}

namespace zenririx.SPApps.Common.ServerUtilities.SiteUtilities
{
}

namespace zenririx.SPApps.Common.ServerUtilities.StringCommon
{
}

namespace zenririx.SPApps.Common.ServerUtils
{
}

namespace zenririx.SPNotifications.Common.Extensions
{
}

namespace zenririx.SPNotifications.Common.Helpers
{
}

namespace zenririx.SPNotifications.Common.Models.Const
{
}

namespace zenririx.SPNotifications.DataAccess.Finders
{
}

namespace zenririx.Shared
{
}

namespace zenririx.Shared.ServerAPI
{
}

namespace zenririx.Shared.ServerAPI.Utilities
{
}
