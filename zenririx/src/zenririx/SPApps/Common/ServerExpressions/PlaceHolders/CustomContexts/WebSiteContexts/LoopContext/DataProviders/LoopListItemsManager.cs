/*
 * Builds the CAML query for a loop and loads every matching item of the loop list into memory.
 * LoadListItems_ composes the query in layers: a lookup filter for sublists, then the chosen list
 * view, then the caller's CAML, then a row limit. It then runs LoopListItemsBatchValueLoader over
 * that query and collects each page into a single list. For a document library, a separate query
 * first finds the library item that points at the current item, which costs an extra round trip to
 * the server.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Common;
using zenririx.SPApps.Common.CamlQuery.Filters;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation.DataProviders;
using zenririx.SPApps.Common.ServerUtils;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders
{
    public class LoopListItemsManager
    {
        #region Properties
        private readonly ClientContext ClientContext;
        private readonly ExpressionDataSource DataSource;
        private readonly LoopParametersInfo LoopParameters;
        /// <summary>
        /// Fallback row limit from the "loopRowLimit" app setting; it is null when the setting is
        /// absent, and is used whenever the loop's own RowLimit is empty or not numeric.
        /// </summary>
        private string defaultRowLimit = ConfigurationManager.AppSettings["loopRowLimit"];
        #endregion

        #region Constructor
        public LoopListItemsManager(ClientContext context, ExpressionDataSource dataSource, LoopParametersInfo loopParameters)
        {
            this.ClientContext = context;
            this.DataSource = dataSource;
            this.LoopParameters = loopParameters;
        }
        #endregion

        #region Additional methods
        private ClientContext ClientContext_()
        {
            return this.ClientContext;
        }

        private ExpressionDataSource DataSource_()
        {
            return this.DataSource;
        }

        private LoopParametersInfo LoopParameters_()
        {
            return this.LoopParameters;
        }

        public List<ListItem> LoadListItems(LoopData loopData)
        {
            return LoadListItems_(loopData);
        }
        #endregion

        #region Private Methods
        private List<ListItem> LoadListItems_(LoopData loopData)
        {
            var loopListInfo = loopData.LoopListInfo;
            List list = loopData.LoopList;
            List<ListItem> items = new List<ListItem>();
            var xml = this.GetCamlQueryForLoop_(list, loopListInfo);

            // UseBatchLoading is true exactly when the loop gives no numeric row limit, for
            // example an empty RowLimit or "abc"; a RowLimit of "25" turns it off.
            var p = new BatchListItemsParameters()
            {
                Xml = xml,
                ListId = list.Id,
                UseBatchLoading = string.IsNullOrEmpty(this.GetLoopRowLimnit_())
            };

            // The logger is built from the tenant, the web URL and the loop parameters, and the
            // loader's telemetry goes through it.
            LoopLoggerData loopLoggerData = new LoopLoggerData
            {
                TenantId = DataSource_().TenantId,
                WebUrl = DataSource_().WebUrl,
                ListIdentifier = LoopParameters_().ListIdentifier,
                Expression = LoopParameters_().Expression,
                View = LoopParameters_().View,
                Caml = LoopParameters_().Caml,
                RowLimit = LoopParameters_().RowLimit,
                FilterLookupField = LoopParameters_().FilterLookupField
            };

            var loader = new LoopListItemsBatchValueLoader(ClientContext_(), p, new LoopLogger(loopLoggerData));
            // Each page the loader delivers is appended in order, so items ends up holding all
            // pages; the handler must be attached before GetAndProcessValues, which pushes pages
            // only through this event.
            loader.ProcessItems += (ListItemCollection values) =>
            {
                items.AddRange(values.ToList());
            };

            loader.GetAndProcessValues();

            return items;
        }

        private string GetCamlQueryForLoop_(List list, LoopListInfo loopListInfo)
        {
            zenririx.SPApps.Common.CamlQuery.CAML.View caml = new zenririx.SPApps.Common.CamlQuery.CAML.View();

            // Only a sublist gets a relation filter; for NotRelatedList the query starts empty and
            // takes its filter from the view and the caller's CAML alone.
            if (loopListInfo.LoopListType == LoopListType.SubList)
            {
                var lookupField = this.GetLoopLookupField_(loopListInfo);
                // A non-null value comes only from a document library in which a referencing
                // item's ID was found; other lists get null and take the else branch.
                ExpectedValue expectedValue = this.GetLookupFieldId_(list, lookupField);

                // With an ID such as 7, the query matches items whose ID begins with "7;" or
                // equals 7, across all folders because of the RecursiveAll scope.
                if (expectedValue != null)
                {
                    caml.Scope = "RecursiveAll";
                    caml.Query = new Query()
                    {
                        Where = new WhereFilter()
                        {
                            FilterElement = new OrFilter()
                            {
                                FilterElements = new FilterElement[]
                                {
                                    new BeginsWithFilter()
                                    {
                                        FieldRef = new FieldRef()
                                        {
                                            Name = "ID"
                                        },
                                        Value = new ExpectedValue
                                        {
                                            Value = expectedValue.Value+";",
                                            Type = "Lookup"
                                        }
                                    },
                                    new EqualFilter()
                                    {
                                        FieldRef = new FieldRef()
                                        {
                                            Name = "ID"
                                        },
                                        Value = expectedValue
                                    }
                                }
                            }
                        }
                    };
                }
                else
                {
                    // Filters on the lookup field's ID part (LookupId) being equal to the current
                    // item's ID; with ItemId 42 the compared value is "42" of type Lookup. A
                    // document library with no item pointing at the current item also lands here.
                    caml.Query = new Query()
                    {
                        Where = new WhereFilter()
                        {
                            FilterElement = new EqualFilter()
                            {
                                FieldRef = new FieldRef()
                                {
                                    Name = lookupField,
                                    LookupId = "true"
                                },
                                Value = new ExpectedValue
                                {
                                    Value = this.DataSource_().ItemId.ToString(),
                                    Type = "Lookup"
                                }
                            }
                        }
                    };
                }
            }

            //recuperar la vista de la lista
            caml = GetListCamlQuery(caml, list);

            // Returns the composed view as CAML text, which LoadListItems_ passes to the loader as
            // Parameters.Xml.
            return caml.GetCAML();
        }

        /// <summary>
        /// Finds the first non-folder item (FSObjType 0) whose lookup field viewFieldName holds the
        /// current item's ID, fetching only its ID with a row limit of 1. It runs its own
        /// ExecuteQueryRetry, so each call is a separate server round trip; it returns null when
        /// nothing matches.
        /// </summary>
        private ListItem GetListItemReference(List list, string viewFieldName)
        {
            var itemId = this.DataSource_().ItemId;
            var caml = new zenririx.SPApps.Common.CamlQuery.CAML.View()
            {
                Query = new Query()
                {
                    Where = new WhereFilter()
                    {
                        FilterElement = new AndFilter()
                        {
                            FilterElements = new FilterElement[]
                            {
                                new EqualFilter()
                                {
                                    FieldRef= new FieldRef()
                                    {
                                        Name = viewFieldName,
                                        LookupId = "true"
                                    },
                                    Value = new ExpectedValue()
                                    {
                                        Value = $"{itemId}",
                                        Type = "Number"
                                    }
                                },
                                new EqualFilter()
                                {
                                    FieldRef= new FieldRef()
                                    {
                                        Name = "FSObjType"
                                    },
                                    Value = new ExpectedValue()
                                    {
                                        Value = "0",
                                        Type = "Integer"
                                    }
                                }
                            }
                        }
                    }
                },
                RowLimit = "1",
                ViewFields = new List<FieldRef>() {
                    new FieldRef()
                    {
                        Name = "ID"
                    }
                }
            };

            var queryString = caml.GetCAML();
            var queryO = new Microsoft.SharePoint.Client.CamlQuery
            {
                ViewXml = queryString
            };

            var items = list.GetItems(queryO);

            this.ClientContext_().Load(items);
            this.ClientContext_().ExecuteQueryRetry();

            return items.FirstOrDefault();
        }

        private ExpectedValue GetLookupFieldId_(List list, string lookupField)
        {
            ExpectedValue value = null;

            // Only document libraries are resolved through a referencing item; every other list
            // type returns null here.
            if (list.BaseType == BaseType.DocumentLibrary)
            {
                var internalItem = this.GetListItemReference(list, lookupField);

                // When no item is found, or the found item's field values have no ID key, value
                // stays null and the caller falls back to the lookup-field filter.
                if (internalItem != null && internalItem.FieldValues != null && internalItem.FieldValues.ContainsKey("ID"))
                {
                    var itemId = internalItem.FieldValues["ID"]?.ToString();

                    value = new ExpectedValue()
                    {
                        Value = itemId,
                        Type = "Lookup"
                    };
                }
            }

            return value;
        }

        /// <summary>
        /// The loop's FilterLookupField parameter, when not empty, overrides the lookup field
        /// detected for the list.
        /// </summary>
        private string GetLoopLookupField_(LoopListInfo loopListInfo)
        {
            var lookupField = loopListInfo.LookupField;

            var filterField = this.LoopParameters_().FilterLookupField;

            if (!string.IsNullOrEmpty(filterField))
            {
                lookupField = filterField;
            }

            return lookupField;
        }

        /// <summary>
        /// Composes the final query in a fixed order: the selected view becomes the base and the
        /// relation filter is merged into it, then the caller's CAML is merged on top, then the row
        /// limit is set. Without a view, the relation-filter view itself is the base.
        /// </summary>
        private zenririx.SPApps.Common.CamlQuery.CAML.View GetListCamlQuery(zenririx.SPApps.Common.CamlQuery.CAML.View caml1, List list)
        {
            //parsear la vista de la lista
            string viewCaml = this.GetViewCamlQuery_(list, this.LoopParameters_().View);

            if (!string.IsNullOrEmpty(viewCaml))
            {
                var view = zenririx.SPApps.Common.CamlQuery.CAML.View.GetFromCaml(viewCaml);

                view.NormalizeEx(this.ClientContext_());

                view.Merge(caml1);

                caml1 = view;
            }

            //parsear caml query
            string camlQuery = this.LoopParameters_().Caml;

            if (!string.IsNullOrEmpty(camlQuery))
            {
                // Trimming lets the StartsWith and EndsWith checks ignore surrounding whitespace.
                camlQuery = camlQuery.Trim();
                //1) handle simple element
                if (camlQuery.StartsWith("<View", StringComparison.OrdinalIgnoreCase) && camlQuery.EndsWith("/>", StringComparison.OrdinalIgnoreCase))
                {
                    // A single self-closing element starting with "<View", for example
                    // "<ViewFields/>", becomes "<View Scope='Recursive'><ViewFields/></View>"
                    // before parsing.
                    camlQuery = "<View Scope='Recursive'>" + camlQuery + "</View>";
                }
                //2) handle multiple element
                else if (camlQuery.StartsWith("<View", StringComparison.OrdinalIgnoreCase) && camlQuery.EndsWith("View>", StringComparison.OrdinalIgnoreCase)
                    && camlQuery.IndexOf("<Query", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    // Several elements that start with "<View" and end with "View>", with no Query
                    // among them, are wrapped in Query before parsing; a whole view with its Query
                    // parses as it is.
                    camlQuery = "<Query>" + camlQuery + "</Query>";
                }

                // Text matching neither form, such as a bare "<Where>" element, is parsed as
                // given.
                var query = zenririx.SPApps.Common.CamlQuery.CAML.View.GetFromCaml(camlQuery);

                caml1.Merge(query);
            }

            //parsear row limit
            var rowLimit = this.GetLoopRowLimnit_();

            // A loop RowLimit of "10" wins; an empty or non-numeric one falls back to the app
            // setting, which may itself be null.
            var loopDefaultRowLimit = !string.IsNullOrEmpty(rowLimit) ? rowLimit : this.defaultRowLimit;

            caml1.RowLimit = loopDefaultRowLimit;

            return caml1;
        }

        /// <summary>
        /// Returns an empty string when no view ID is given, so GetListCamlQuery skips the view
        /// step; an ID that matches no view of the list throws with code 389 and the list
        /// identifier.
        /// </summary>
        private string GetViewCamlQuery_(List list, string viewId)
        {
            string query = string.Empty;

            if (!string.IsNullOrEmpty(viewId))
            {
                // The ID is compared with Guid.ToString(), which gives the lowercase hyphenated
                // form, so a view ID given in braces or in uppercase finds no view.
                var expectedView = list.Views.ToList().FirstOrDefault(p => p.Id.ToString() == viewId);

                if (expectedView == null)
                {
                    throw new Exception("389: The view with id " + viewId + " does not exist in the list " + this.LoopParameters_().ListIdentifier);
                }

                // ViewQuery holds the Query element's content (Where, OrderBy), so it goes inside
                // a Query element.
                query = "<View><Query>" + expectedView.ViewQuery + "</Query></View>";
            }

            return query;
        }

        private string GetLoopRowLimnit_()
        {
            string rowLimit = this.LoopParameters_().RowLimit;

            double rowLimitAux;
            // Any text that double.TryParse accepts counts as numeric and is returned unchanged,
            // so "10.5" passes through as it stands; anything else yields null.
            if (!string.IsNullOrEmpty(rowLimit) && double.TryParse(rowLimit, out rowLimitAux))
            {
                return rowLimit;
            }

            return null;
        }
        #endregion

    }
}
