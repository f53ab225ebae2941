using System;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace zenririx.CSOM.DataProviders
{
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// The parameterless constructor leaves _target null, so the methods that work on the target
    /// list need the listId constructor.
    /// </summary>
    public partial class ListDataProvider : BaseDataProvider
    {
        private List _target;

        public ListDataProvider(ClientContext context)
            : base(context)
        { }

        public ListDataProvider(Guid listId, ClientContext context)
            : base(context)
        {
            this._target = this.GetById(listId);
        }

        public List GetById(Guid listId)
        {
            return Web.Lists.GetById(listId);
        }

        public List GetByTitle(string listTitle)
        {
            return Web.Lists.GetByTitle(listTitle);
        }

        public void LoadListProperties(params Expression<Func<List, object>>[] retrievals)
        {
            // Only queues the load; the properties become available after ExecuteQuery.
            Context.Load(this._target, retrievals);
        }

        public List<Field> LoadListFields(
            params Expression<Func<FieldCollection, object>>[] retrievals)
        {
            var target = this._target;
            return LoadListFields(target, retrievals);
        }

        public List<ContentType> LoadListContentTypes(
            params Expression<Func<ContentTypeCollection, object>>[] retrievals)
        {
            var target = this._target;
            return LoadListContentTypes(target, retrievals);
        }

        /// <summary>
        /// Reads the change log of the list with that id, as the query selects it.
        /// </summary>
        public ChangeCollection GetChanges(Guid listId, ChangeQuery query)
        {
            var changes = GetById(listId).GetChanges(query);
            Context.Load(changes);
            Context.ExecuteQuery();
            return changes;
        }

        /// <summary>
        /// Loads the fields of the given list in one round trip and returns them.
        /// </summary>
        public List<Field> LoadListFields(List list,
            params Expression<Func<FieldCollection, object>>[] retrievals)
        {
            var fields = list.Fields;
            Context.Load(fields, retrievals);
            Context.ExecuteQuery();
            return new List<Field>(fields);
        }

        /// <summary>
        /// Loads the content types of the given list in one round trip and returns them.
        /// </summary>
        public List<ContentType> LoadListContentTypes(List list,
            params Expression<Func<ContentTypeCollection, object>>[] retrievals)
        {
            var contentTypes = list.ContentTypes;
            Context.Load(contentTypes, retrievals);
            Context.ExecuteQuery();
            return new List<ContentType>(contentTypes);
        }
    }
}
