/*
 * Widens a CAML view's existing where filter so it also matches the item whose file name is the
 * given value plus ".aspx". For example, "Report" adds FileLeafRef equal to "Report.aspx", OR-ed
 * with the original condition. When the view, query, where clause or filter is null, the view is
 * left unchanged.
 */
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Common;
using zenririx.SPApps.Common.CamlQuery.Filters;

internal sealed class CamlFilterHelper
{
    public static void AddOrFilter(View camlView, string dataBaseUrlValue)
    {
        if (camlView?.Query?.Where?.FilterElement != null)
        {
            var dataBaseUrlWithFileExtension = dataBaseUrlValue + ".aspx";

            camlView.Query.Where.FilterElement = new OrFilter
            {
                FilterElements = new FilterElement[]
                {
                    camlView.Query.Where.FilterElement,
                    new EqualFilter
                    {
                        FieldRef = new FieldRef()
                        {
                            Name = "FileLeafRef"
                        },
                        Value = new ExpectedValue()
                        {
                            Type = "Text",
                            Value = dataBaseUrlWithFileExtension
                        }
                    }
                }
            };
        }
    }
}
