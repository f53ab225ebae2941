/*
 * Joins the predicates of all child filters into one predicate that is true when any child
 * matches. The first child's lambda supplies the parameter list of the result, and each further
 * child's body is passed through ParameterRebinder before being added with Expression.Or.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using zenririx.SPApps.Common.CamlQuery.Common;
using System.Linq.Expressions;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    [XmlType("Or")]
    public class OrFilter : ConditionalFilterElement
    {
        public OrFilter()
            : base()
        {
        }

        public override Expression<Func<LocalListItem, bool>> VerifyFilter()
        {
            // FilterElements must hold at least one element; an empty array makes this index
            // throw.
            var finalFilter = FilterElements[0].VerifyFilter();

            if (FilterElements.Length == 1)
            {
                // With one child its predicate is returned as it is, with no rebinding or new
                // lambda.
                return finalFilter;
            }

            Expression left = finalFilter.Body;

            for (int i = 1; i < FilterElements.Length; i++)
            {
                var filterExpr = FilterElements[i].VerifyFilter();

                // Maps each parameter of the first predicate to the parameter at the same position
                // in the current child's predicate, then visits the child's body with that map.
                var validExpression = ParameterRebinder.ReplaceParameters(finalFilter.Parameters 
                    .Select((param, index) => new { param, index })
                    .ToDictionary(v => v.param, v => filterExpr.Parameters[v.index]), filterExpr.Body);

                // Builds left to right, so children a, b, c give (a Or b) Or c; Expression.Or on
                // booleans evaluates both sides instead of short-circuiting.
                left = Expression.Or(left, validExpression);
            }
            
            return Expression.Lambda<Func<LocalListItem, bool>>(left, finalFilter.Parameters);
        }

        protected override ConditionalFilterElement CreateNewFilter()
        {
            return new OrFilter();
        }
    }
}
