/*
 * Widens an existing CAML view query so that it also matches one extra item chosen by URL.
 */
using zenririx.SPApps.Common.CamlQuery.Common;
using zenririx.SPApps.Common.CamlQuery.Filters;
using CamlView = zenririx.SPApps.Common.CamlQuery.CAML.View;

/// <summary>
/// Helper methods for CAML views.
/// </summary>
internal sealed class CamlViewHelper
{
    public static void AppendOrFilter(CamlView view, string url)
    {
        // A view with no filter is left unchanged. Otherwise the old filter becomes the first
        // branch of an OrFilter. The second branch tests a looked-up field for equality with the
        // url plus a looked-up suffix.
        if (view?.Query?.Where?.FilterElement != null)
        {
            string value = url + StringLookupCache.Get(512881064);
            WhereFilter where = view.Query.Where;
            where.FilterElement = new OrFilter
            {
                FilterElements = new FilterElement[]
                {
                    view.Query.Where.FilterElement,
                    new EqualFilter
                    {
                        FieldRef = new FieldRef { Name = StringLookupCache.Get(512880991) },
                        Value = new ExpectedValue { Type = StringLookupCache.Get(512881022), Value = value }
                    }
                }
            };
        }
    }
}
