/*
 * Builds an equality predicate for one field, using the nested SpecificValue when one is set.
 */
using zenririx.SPApps.Common.CamlQuery.Common;
using System;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    [XmlType("Eq")]
    public class EqualFilter : ComparisonFilter
    {
        #region Public Instance Methods

        public override Expression<Func<LocalListItem, bool>> VerifyFilter()
        {
            var expValue = Value.GetExpectedValue();


            // A value implementing ICustomEqualsQuery supplies its own lambda, whose body is
            // rewrapped with its first parameter as a LocalListItem predicate.
            if (expValue is ICustomEqualsQuery customEqualsQuery)
            {
                // possible custom implementation
                var customLambda = customEqualsQuery.GetEquals(this.FieldRef.Name);
                var exp = customLambda.Parameters[0];
                return Expression.Lambda<Func<LocalListItem, bool>>(customLambda.Body, exp);
            }
            else
            {
                var lambda = expValue.GetExpression(FieldRef.Name);

                var expression = lambda.Parameters[0];
                var expConst = Expression.Constant(expValue.GetValue(), typeof(string));


                // Compares the field's text with GetValue through string equality, which is
                // ordinal and case-sensitive.
                return Expression.Lambda<Func<LocalListItem, bool>>(
                Expression.Equal(lambda.Body, expConst), expression);
            }
        }

        #endregion
    }
}
