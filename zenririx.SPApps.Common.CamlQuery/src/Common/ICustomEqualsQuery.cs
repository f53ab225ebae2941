/*
 * Lets an expected value supply its own equality and inequality predicates over list items, which
 * NotEqualFilter uses in place of a plain string comparison.
 */
using System;
using System.Linq.Expressions;

namespace zenririx.SPApps.Common.CamlQuery.Common
{
    public interface ICustomEqualsQuery
    {
        Expression<Func<LocalListItem, bool>> GetEquals(string field);

        Expression<Func<LocalListItem, bool>> GetNotEquals(string field);

        string GetValue();
    }
}
