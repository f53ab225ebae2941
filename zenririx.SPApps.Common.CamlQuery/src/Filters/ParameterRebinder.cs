/*
 * Rewrites an expression tree by swapping parameter nodes according to a map, leaving every other
 * node and every unmapped parameter as it was.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using zenririx.SPApps.Common.CamlQuery.Common;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    public class ParameterRebinder : ExpressionVisitor
    {
        private readonly Dictionary<ParameterExpression, ParameterExpression> map;

        public ParameterRebinder(Dictionary<ParameterExpression, ParameterExpression> map)
        {
            // A null map becomes an empty dictionary, so visiting still works and replaces
            // nothing.
            this.map = map ?? new Dictionary<ParameterExpression, ParameterExpression>();
        }

        public static Expression ReplaceParameters(Dictionary<ParameterExpression, ParameterExpression> map, Expression exp)
        {
            return new ParameterRebinder(map).Visit(exp);
        }

        /// <summary>
        /// Called for each parameter reference in the tree; a mapped parameter is exchanged for its
        /// target before the base visitor returns it.
        /// </summary>
        protected override Expression VisitParameter(ParameterExpression p)
        {
            ParameterExpression replacement;

            if (map.TryGetValue(p, out replacement))
            {
                p = replacement;
            }

            return base.VisitParameter(p);
        }
    }
}
