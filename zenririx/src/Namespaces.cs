// Namespaces that files import with a using directive while using nothing from them. Declaring
// them lets those directives resolve. Importers: 007 FunctionGetAPIKeyContext.cs, ActionBatchInfo.cs
// (RelatedEntities, RelatedEntities.SPList); SharePointScriptLoader.cs (SPExpressions.ExpressionTypes);
// LoopListManager.cs (ListsEvaluation); LoopListItemsManager.cs (ListItemsEvaluation.DataProviders,
// ServerUtils); FeildsPlaceHoldersContext.cs (PlaceHoldersV2.Factories).
namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.RelatedEntities
{
}

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.RelatedEntities.SPList
{
}

namespace zenririx.SPApps.Common.SPExpressions.ExpressionTypes
{
}

namespace zenririx.SPApps.Common.ServerExpressions.ListsEvaluation
{
}

namespace zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation.DataProviders
{
}

namespace zenririx.SPApps.Common.ServerUtils
{
}

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.PlaceHoldersV2.Factories
{
}
