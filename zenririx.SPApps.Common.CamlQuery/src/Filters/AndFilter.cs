/*
 * Combines the predicates of all child filters into one LocalListItem predicate joined by AND.
 * CreateNewFilter supplies a node of the same kind when Normalize splits a long child list.
 */
using zenririx.SPApps.Common.CamlQuery.Common;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    [XmlType("And")]
    public class AndFilter : ConditionalFilterElement
    {
        #region Public Instance Methods

        public override Expression<Func<LocalListItem, bool>> VerifyFilter()
        {
            // Expects at least one child; a single child's predicate is returned unchanged.
            var lambdaCombiner = FilterElements[0].VerifyFilter();
            if (FilterElements.Length == 1)
            {
                return lambdaCombiner;
            }
            else
            {
                var expCombiner = lambdaCombiner.Body;

                for (var i = 1; i < FilterElements.Length; i++)
                {
                    var lambda2Combine = FilterElements[i].VerifyFilter();

                    // The dictionary maps each parameter of the child lambda to the one at the
                    // same position in the first lambda, so every body shares one item parameter.
                    var lambda2CombineBody = ParameterRebinder.ReplaceParameters(
                        lambdaCombiner.Parameters.Select(
                            (f, index) => new { f, s = lambda2Combine.Parameters[index] }).ToDictionary(p => p.s, p => p.f),
                            lambda2Combine.Body);

                    // Expression.And on booleans evaluates both sides, with no short-circuit.
                    expCombiner = Expression.And(expCombiner, lambda2CombineBody);
                }

                return Expression.Lambda<Func<LocalListItem, bool>>(expCombiner, lambdaCombiner.Parameters);
            }
        }

        protected override ConditionalFilterElement CreateNewFilter()
        {
            return new AndFilter();
        }
        #endregion
    }
}
