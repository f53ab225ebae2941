/*
 * Manages user custom actions on one list, which is found by id at construction. Adding and
 * updating both pass the name and JSON properties to SetCustomActionProperties and then return the
 * action without executing the context.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;

namespace zenririx.CSOM.DataProviders
{
    public partial class ListCommandActionsDataProvider : BaseDataProvider
    {
        private readonly List list;

        private readonly Guid clientSideComponentId;

        private int startSequenceValue;

        public ListCommandActionsDataProvider(ClientContext context, Guid listId, Guid componentId) : base(context)
        {
            this.list = this.Web.GetListById(listId);
            this.clientSideComponentId = componentId;
            // StartSequenceValue defaults to 100, and callers may change it after construction.
            this.StartSequenceValue = 100;
        }

        private List List
        {
            get { return list; }
        }

        public Guid ClientSideComponentId
        {
            get { return clientSideComponentId; }
        }

        public int StartSequenceValue
        {
            get { return startSequenceValue; }
            set { startSequenceValue = value; }
        }

        public UserCustomAction AddCommandAction(string name, string jsonProperties)
        {
            // Add creates a new action on every call, so calling it twice with the same name gives
            // two actions.
            UserCustomAction userCustomAction = this.list.UserCustomActions.Add();
            this.SetCustomActionProperties(userCustomAction, name, jsonProperties);

            return userCustomAction;
        }

        public UserCustomAction UpdateCommandAction(Guid actionId, string name, string jsonProperties)
        {
            // GetById only references the action; an unknown id surfaces when the context
            // executes.
            UserCustomAction userCustomAction = this.list.UserCustomActions.GetById(actionId);
            this.SetCustomActionProperties(userCustomAction, name, jsonProperties);

            return userCustomAction;
        }
    }
}
