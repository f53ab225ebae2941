/*
 * Binds a provider to one list item. The constructor resolves the list by id from the web and
 * stores the item id, both in private properties that only this class can read.
 */
using zenririx.CSOM.Core;
using zenririx.CSOM.FieldValueMapper;
using zenririx.CSOM.FieldValueMapper.Interfaces;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace zenririx.CSOM.DataProviders
{
    public class ItemVersioningDataProvider : BaseDataProvider
    {
        private List list;
        private int itemId;

        public ItemVersioningDataProvider(ClientContext context, Guid listId, int itemId) : base(context)
        {
            // GetById only builds a client object; no server request is made until the context
            // executes.
            this.List = Web.Lists.GetById(listId);
            this.ItemId = itemId;
        }

        private List List
        {
            get { return list; }
            set { list = value; }
        }

        private int ItemId
        {
            get { return itemId; }
            set { itemId = value; }
        }
    }
}
