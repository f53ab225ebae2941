/*
 * Decides which items a loop works over and loads them. LoadData reuses the data source's existing
 * LoopData when the loop names no list, view, CAML, row limit or filter field. Otherwise it takes
 * the given LoopData, or a new one from NewLoopData, and fills its items through
 * LoopListItemsManager. GetLoopListInfo_ classifies a list as a sublist when one of its lookup
 * fields points at the list the current item belongs to.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPApps.Common.ServerExpressions.ListsEvaluation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders
{
    public partial class LoopListManager
    {
        #region Properties
        private ListDataProvider ListDataProvider;
        private LoopListItemsManager LoopListItemsManager;
        private readonly ExpressionDataSource DataSource;
        private readonly LoopParametersInfo LoopParameters;
        private readonly FieldsManager FieldsManager;
        #endregion

        #region Constructor
        public LoopListManager(ClientContext context, ExpressionDataSource dataSource, LoopParametersInfo loopParameters)
        {
            this.ListDataProvider_(new ListDataProvider(context));
            this.LoopListItemsManager_(new LoopListItemsManager(context, dataSource, loopParameters));
            this.DataSource = dataSource;
            this.LoopParameters = loopParameters;
            this.FieldsManager = new FieldsManager();
        }
        #endregion

        #region Additional methods
        private ListDataProvider ListDataProvider_()
        {
            return this.ListDataProvider;
        }

        private void ListDataProvider_(ListDataProvider value)
        {
            this.ListDataProvider = value;
        }

        private LoopListItemsManager LoopListItemsManager_()
        {
            return this.LoopListItemsManager;
        }

        private void LoopListItemsManager_(LoopListItemsManager value)
        {
            this.LoopListItemsManager = value;
        }

        private ExpressionDataSource DataSource_()
        {
            return this.DataSource;
        }

        private LoopParametersInfo LoopParameters_()
        {
            return this.LoopParameters;
        }

        private FieldsManager FieldsManager_()
        {
            return this.FieldsManager;
        }

        public LoopData LoadData(LoopData loopData)
        {
            // All five parameters must be empty for the cached data to be reused; setting any one
            // of them, even only RowLimit, forces a fresh query.
            if (this.DataSource_().LoopData != null && string.IsNullOrEmpty(LoopParameters_().ListIdentifier) && string.IsNullOrEmpty(LoopParameters_().View) && string.IsNullOrEmpty(LoopParameters_().Caml) && string.IsNullOrEmpty(LoopParameters_().RowLimit) && string.IsNullOrEmpty(LoopParameters_().FilterLookupField))
            {
                return this.DataSource_().LoopData;
            }

            if (loopData == null)
            {
                loopData = this.NewLoopData();
            }

            // The loaded items replace any earlier LoopListItems on the same object, which is also
            // the object returned.
            loopData.LoopListItems = this.LoopListItemsManager_().LoadListItems(loopData);

            return loopData;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Starts as NotRelatedList and switches to SubList only when a lookup field matches; a
        /// null or empty ListId value in ItemRelatedData leaves the list unrelated.
        /// </summary>
        private LoopListInfo GetLoopListInfo_(List list)
        {
            LoopListInfo loopListInfo = new LoopListInfo
            {
                LoopListType = LoopListType.NotRelatedList
            };

            Microsoft.SharePoint.Client.FieldLookup field = null;
            var listId = this.DataSource_().ItemRelatedData["ListId"]?.ToString();

            if (!string.IsNullOrEmpty(listId))
            {
                // Loads the current item's list by ID or title, fetching only its Id, which is
                // what the lookup fields are compared against.
                var internalList = this.ListDataProvider_().LoadByIdOrTitle(listId, p => p.Id);

                field = null;
                // Only lookup fields are scanned, and the first one whose LookupList parses as a
                // GUID equal to that list's Id wins; later matches are ignored.
                foreach (var item in list.Fields.Where(p => p.FieldTypeKind == FieldType.Lookup).ToList())
                {
                    var f = item as Microsoft.SharePoint.Client.FieldLookup;//Lookup

                    Guid aux;
                    if (f != null && f.LookupList != null && Guid.TryParse(f.LookupList, out aux) && aux == internalList.Id)
                    {
                        field = (Microsoft.SharePoint.Client.FieldLookup)item;
                        break;
                    }
                }

                if (field != null)
                {
                    loopListInfo.LoopListType = LoopListType.SubList;
                    // The field's internal name is stored so that the items query can filter on
                    // it.
                    loopListInfo.LookupField = field.InternalName;
                }
            }

            return loopListInfo;
        }
        #endregion
    }
}
