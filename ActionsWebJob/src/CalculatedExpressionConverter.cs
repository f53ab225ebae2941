/*
 * Turns a stored calculated expression entity into a CalculatedExpressionValuesManager. Convert
 * builds a notifications placeholder provider from the entity's change-log column references and
 * decodes the JSON-stored expression into code. It then wraps both in an ExpressionsData, which is
 * passed to the manager along with the original entity.
 */
using System.Collections.Generic;
using System.Linq;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPNotifications.Common.Expressions.PlaceHolders;

/// <summary>
/// Converts a calculated expression into the data needed for evaluating it.
/// </summary>
internal sealed partial class CalculatedExpressionConverter
{
    internal CalculatedExpressionValuesManager Convert(zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression.CalculatedExpression calculatedExpression)
    {
        PlaceHoldersContextsProvider placeHoldersProvider = new NotificationsPlaceHoldersContextsProvider(
            new FieldsPlaceHoldersFactory(calculatedExpression.ChangeLogColumnRefs.ToDictionary(column => GetColumnKey(column), column => GetColumnFieldInfo(column))),
            ExpressionAcceleratorType.Notifications);
        string expression = ExpressionModel.ConvertCodeFromJson(calculatedExpression.Expression);
        return new CalculatedExpressionValuesManager(new ExpressionsData { PlaceHoldersProvider = placeHoldersProvider, Expressions = this.CreateExpressions(expression) }, calculatedExpression);
    }

    private List<string> CreateExpressions(string expression)
    {
        return new List<string> { expression };
    }
}
