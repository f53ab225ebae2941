/*
 * Builds a predicate that is true for list items whose field differs from the filter's expected
 * value. The expected value decides how: if it implements ICustomEqualsQuery, its own inequality
 * expression is used; otherwise the value's field accessor is compared against its string form.
 */
using zenririx.SPApps.Common.CamlQuery.Common;
using System;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    [XmlType("Neq")]
    public class NotEqualFilter : ComparisonFilter
    {
        public NotEqualFilter()
            : base()
        {
        }

        public override Expression<Func<LocalListItem, bool>> VerifyFilter()
        {
            ExpectedValue expectedValue = Value.GetExpectedValue();
            ICustomEqualsQuery iCustomEqExpr = expectedValue as ICustomEqualsQuery;

            if (iCustomEqExpr != null)
            {
                // The custom expression is rebuilt from its body and first parameter, so the
                // result is a fresh lambda of the exact Func<LocalListItem, bool> type.
                var ceExpression = iCustomEqExpr.GetNotEquals(FieldRef.Name);
                var parameter = ceExpression.Parameters[0];
                return Expression.Lambda<Func<LocalListItem, bool>>(ceExpression.Body, parameter);
            }
            else
            {
                var getFieldNameExpression = expectedValue.GetExpression(FieldRef.Name);
                var parameter = getFieldNameExpression.Parameters[0];
                // The constant is typed string, so the accessor body must be comparable with a
                // string for Expression.NotEqual to build the node.
                ConstantExpression ce = Expression.Constant(expectedValue.GetValue(), typeof(string));

                return Expression.Lambda<Func<LocalListItem, bool>>(Expression.NotEqual(getFieldNameExpression.Body, ce), parameter);
            }
        }
    }
}
