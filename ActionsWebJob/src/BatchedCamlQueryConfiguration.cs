/*
 * Collects lookup values and turns them into CAML views that each filter on at most 100 of them.
 * Callers add values with AddValue, can check HasAnyValues, then iterate CreateViews. Each view it
 * yields is a clone of the base view, and its Where clause ANDs any existing filter with an OR of
 * begins-with matches on the lookup field.
 */
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Common;
using zenririx.SPApps.Common.CamlQuery.Configurations;
using zenririx.SPApps.Common.CamlQuery.Filters;
using zenririx.SPApps.Common.CamlQuery.Models;

internal sealed class BatchedCamlQueryConfiguration : BaseActionCamlConfiguration
{
    private const int BatchSize = 100;

    private readonly List<string> _values;
    private readonly string _fieldName;
    private readonly string _lookupName;

    internal BatchedCamlQueryConfiguration(CamlConfigurationModel configuration, string fieldName)
        : base(configuration)
    {
        _fieldName = fieldName;
        _lookupName = configuration.LookupName;
        _values = new List<string>();
    }

    public List<string> GetValues()
    {
        return _values;
    }

    public void AddValue(string value)
    {
        GetValues().Add(value);
    }

    public bool HasAnyValues()
    {
        return zenririx.SPNotifications.Common.CollectionHelper.HasContent(GetValues());
    }

    public IEnumerator<View> CreateViews()
    {
        // Steps through the values 100 at a time, so 250 values give three views covering 100, 100
        // and 50 values, and no values give no views.
        for (var skip = 0; skip < GetValues().Count; skip += BatchSize)
        {
            var batch = GetValues().Skip(skip).Take(BatchSize).ToList();
            // Cloning leaves the shared base view unchanged, so each batch starts from the
            // original query.
            var view = (View)View.Clone();

            var orFilter = new OrFilter();
            orFilter.FilterElements = batch.Select(value => new BeginsWithFilter { FieldRef = new FieldRef { Name = _lookupName }, Value = new ExpectedValue { Type = "Text", Value = value } }).ToArray();
            orFilter.Normalize();

            // A batch with one value uses its single begins-with filter directly rather than an OR
            // with one element.
            var filter = orFilter.FilterElements.Count() == 1 ? orFilter.FilterElements[0] : orFilter;

            if (view.Query.Where == null)
            {
                view.Query.Where = new WhereFilter();
            }

            if (view.Query.Where.FilterElement == null)
            {
                view.Query.Where.FilterElement = filter;
            }
            else
            {
                // The existing Where filter is kept and combined with the batch filter, so both
                // must match.
                var andFilter = new AndFilter();
                andFilter.FilterElements = new FilterElement[] { view.Query.Where.FilterElement, filter };
                view.Query.Where.FilterElement = andFilter;
            }

            CamlViewHelper.AppendOrFilter(view, _fieldName);
            view.Query.Where.FilterElement.Normalize();

            yield return view;
        }
    }
}
