/*
 * Provides CAML view configurations for actions that initialise values. The aggregation variant
 * can split one filtered query into consecutive ID ranges of 4999 when the list holds more than
 * 4999 items. On first enumeration it loads the list's item count. If that count is large, it
 * looks up the lowest and highest IDs with one-row queries, unless a start ID was supplied. It
 * then yields one cloned view per range, each combining the range with the original filter.
 * Unfiltered views, small lists and empty lists get the original view back as a single batch.
 */
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Configurations;
using zenririx.SPApps.Common.CamlQuery.Filters;
using zenririx.SPApps.Common.CamlQuery.Models;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using System.Linq;
using System;
using View = zenririx.SPApps.Common.CamlQuery.CAML.View;
using FieldRef = zenririx.SPApps.Common.CamlQuery.Common.FieldRef;
using ExpectedValue = zenririx.SPApps.Common.CamlQuery.Common.ExpectedValue;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.CAML
{
    /// <summary>
    /// Adds nothing to the base configuration; it exists as a distinct type for init actions and as
    /// the base of the aggregation variant.
    /// </summary>
    public class InitActionCamlConfiguration : BaseActionCamlConfiguration
    {
        public InitActionCamlConfiguration(CamlConfigurationModel camlConfigurationModel)
            : base(camlConfigurationModel)
        {
        }
    }

    /// <summary>
    /// The list and an optional start ID come from the caller; the range values and flags are
    /// filled in lazily on the first GetBatchEnumerator call.
    /// </summary>
    public class InitAggregationCamlConfiguration : InitActionCamlConfiguration
    {
        int? _fromId;
        private int? _toId;
        private bool _wasCalculated;
        private bool _needIteration;
        private List _list;

        internal InitAggregationCamlConfiguration(CamlConfigurationModel configurationModel, List list, int? fromId)
            : base(configurationModel)
        {
            _list = list;
            // Zero is treated as "no start ID", so the lowest ID in the list is looked up instead.
            _fromId = fromId == 0 ? null : fromId;
        }

        public virtual IEnumerator<View> GetBatchEnumerator()
        {
            CalculateNceccaryValues();

            // Splitting only happens when the view already has a where condition; otherwise one
            // unchanged view is yielded.
            if (_needIteration && View.Query?.Where?.FilterElement != null)
            {
                // Ranges are half-open [i, i + 4999); with IDs from 1 to 12000 they start at 1,
                // 5000 and 9999, and the last range runs past the highest ID.
                for (int i = _fromId.Value; i <= _toId; i += 4999)
                {
                    var newView = (View)View.Clone();

                    // The range and the view's original condition are ANDed, so each batch returns
                    // only filtered items inside its ID window.
                    newView.Query.Where
                        .FilterElement = new AndFilter()
                    {
                        FilterElements = new[]
                        {
                            new AndFilter()
                            {
                                FilterElements = new FilterElement[]
                                {
                                    new GreaterOrEqualsFilter()
                                    {
                                        FieldRef = new FieldRef()
                                        {
                                            Name = "ID"
                                        },
                                        Value = new ExpectedValue()
                                        {
                                            Type = "Integer",
                                            Value = string.Format("{0}", i)
                                        }
                                    },
                                    new LessFilter()
                                    {
                                        FieldRef = new FieldRef()
                                        {
                                            Name = "ID"
                                        },
                                        Value = new ExpectedValue()
                                        {
                                            Type = "Integer",
                                            Value = string.Format("{0}", i + 4999)
                                        }
                                    }
                                }
                            },
                            newView.Query.Where.FilterElement
                        }
                    };

                    yield return newView;
                }
            }
            else
                yield return View;
        }

        /// <summary>
        /// Guarded by _wasCalculated, so the server is queried at most once per instance, even if
        /// the enumerator is requested again.
        /// </summary>
        private void CalculateNceccaryValues()
        {
            if (!_wasCalculated)
            {
                if (View.Query?.Where?.FilterElement != null)
                {
                    _list.EnsureProperty(x => x.ItemCount);

                    // At 4999 items or fewer, _needIteration stays false and the single original
                    // view is used.
                    if (_list.ItemCount > 4999)
                    {
                        if (!_fromId.HasValue)
                            _fromId = SetIdValue(true);

                        if (!_toId.HasValue)
                            _toId = SetIdValue(false);

                        // If either bound is null, the list returned no rows, and iteration stays
                        // off.
                        if (_fromId.HasValue && _toId.HasValue)
                            _needIteration = true;
                    }
                }

                _wasCalculated = true;
            }
        }

        /// <summary>
        /// Fetches one item ordered by ID, ascending for the lowest ID and descending for the
        /// highest; the result is null when the list is empty.
        /// </summary>
        private int? SetIdValue(bool ascending)
        {
            int? id = null;
            var context = _list.Context;
            var orderBy = ascending ? "TRUE" : "FALSE";
            var query = _list.GetItems(new CamlQuery { ViewXml = $"<View><Query><OrderBy><FieldRef Name='ID' Ascending='{orderBy}' /></OrderBy></Query><RowLimit>1</RowLimit></View>" });
            context.Load(query);
            // Runs a separate server round trip on the list's own context for each bound that is
            // looked up.
            context.ExecuteQueryRetry();

            var item = query.FirstOrDefault();

            if (item != null)
                id = item.Id;

            return id;
        }
    }
}
