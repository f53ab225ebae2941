/*
 * Holds the state of one loop evaluation as plain settable properties: the loop list, its fields,
 * the items loaded for it, how it relates to the current item, and the providers used while
 * evaluating. LoopListItemsManager reads LoopList and LoopListInfo to build its query, and
 * LoopListManager.LoadData fills LoopListItems; every field starts null until a caller assigns it.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.ColumnDataRetrievers;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders
{
    public class LoopData
    {
        private List loopList = null;
        private List<Field> loopListFields = null;
        private List<ListItem> loopListItems = null;
        private LoopListInfo loopListInfo = null;
        private PlaceHoldersContextsProvider placeHoldersContextsProvider = null;
        private ColumnDataRetriversProvider columnDataRetriversProvider = null;

        public List LoopList { get => loopList; set => loopList = value; }
        public List<Field> LoopListFields { get => loopListFields; set => loopListFields = value; }
        public List<ListItem> LoopListItems { get => loopListItems; set => loopListItems = value; }
        public PlaceHoldersContextsProvider PlaceHoldersContextsProvider { get => placeHoldersContextsProvider; set => placeHoldersContextsProvider = value; }
        public ColumnDataRetriversProvider ColumnDataRetriversProvider { get => columnDataRetriversProvider; set => columnDataRetriversProvider = value; }
        public LoopListInfo LoopListInfo { get => loopListInfo; set => loopListInfo = value; }
    }
}
