/*
 * Builds a CalculatedExpressionValues for a stored calculated expression. Its placeholders come
 * from the expression's change-log columns, keyed by field name, so two refs to the same field
 * name make ToDictionary throw. The stored JSON expression is converted to code and passed as a
 * single-element expression list, with no expression accelerator.
 */
using System.Collections.Generic;
using System.Linq;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using zenririx.SPNotifications.Common.Expressions.PlaceHolders;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;

internal sealed class CalculatedExpressionFactory
    {
        internal CalculatedExpressionValues BuildCalculatedExpression(CalculatedExpression calculatedExpression)
        {
            var placeHoldersProvider = new NotificationsPlaceHoldersContextsProvider(
                new FieldsPlaceHoldersFactory(calculatedExpression.ChangeLogColumnRefs.ToDictionary(chCR => chCR.ChangeLogColumn.FieldName, chCR => FieldsInfoProvider.CreateFromChangeLogColumn(chCR.ChangeLogColumn.FieldName, chCR.ChangeLogColumn.FieldType))),
                ExpressionAcceleratorType.None);

            string expressionFromJson = ExpressionModel.ConvertCodeFromJson(calculatedExpression.Expression);

            return new CalculatedExpressionValues(new ExpressionsData
            {
                PlaceHoldersProvider = placeHoldersProvider,
                Expressions = GetExpressions(expressionFromJson)
            }, calculatedExpression);
        }

        private List<string> GetExpressions(string expression)
        {
            return new List<string> { expression };
        }
    }
