/*
 * Evaluates one CAML filter string as an expression for a list, without a specific item. The
 * constructor makes the CAML the only expression and builds a placeholder provider over an empty
 * field map for the WebClient accelerator. EvaluateCAMLFilter then sets up one data source with
 * item id 0 and empty value maps, prepares placeholder data through the client context, and
 * returns the first result.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using zenririx.SPNotifications.Common.Expressions.PlaceHolders;
using System;
using System.Collections.Generic;

namespace zenririx.SPNotifications.SAWebJob.Expressions.Managers
{
	public class CAMLFilterExpressionValuesManager: ExpressionValuesManager
	{
		public CAMLFilterExpressionValuesManager(string caml, Guid tenantId, string webUrl, Guid listId, Guid solutionId)
			: base(new ExpressionsData
			{
				Expressions = new List<string> { caml },
                PlaceHoldersProvider = new NotificationsPlaceHoldersContextsProvider(
                    new FieldsPlaceHoldersFactory(new Dictionary<string, FieldInfo>()),
                    ExpressionAcceleratorType.WebClient)
            }, tenantId, webUrl, listId, solutionId)
		{
		}

		public ExpressionEvaluationResult EvaluateCAMLFilter(ClientContext context, bool testEvaluation = false)
		{
			ExpressionDataSource expressionData;
            {
                expressionData = new ExpressionDataSource
                {
                    ItemId = 0,
                    ListId = ListId,
                    TenantId = TenantId,
                    WebUrl = WebUrl,
                    SolutionId = SolutionId,
                    TestEvaluation = testEvaluation,
                    SharedData = new Dictionary<string, object>(),
                    ItemRelatedData = new Dictionary<string, object>(),
                    AdditionalFieldInfo = new Dictionary<string, string>(),
                    FieldValues = new Dictionary<string, string>(),
                    OriginalFieldValues = new Dictionary<string, string>(),
                    VersionsUsed = false
                };
                // Assigned before PreparePlaceholdersData is called, and replaces whatever the
                // inherited field held from an earlier call.
                dataSource = new List<ExpressionDataSource> { expressionData };
                PreparePlaceholdersData(context);
            }
            // The first result matches the single expression given in the constructor, the CAML
            // filter.
            return EvaluateForListItem(0)[0];
		}
	}
}
