/*
 * Adds or edits user custom actions on the context's web. Each entry point obtains an action and
 * hands it to AssignActionProperties with a name and JSON properties. The component id given at
 * construction is exposed read-only.
 */
using Microsoft.SharePoint.Client;

using System;

namespace zenririx.CSOM.DataProviders
{
    public partial class AppCustomizerActionDataProvider : BaseDataProvider
    {
        private readonly Guid _clientSideComponentId;

        public AppCustomizerActionDataProvider(ClientContext context, Guid componentId) : base(context)
        {
            _clientSideComponentId = componentId;
        }

        public Guid ClientSideComponentId => _clientSideComponentId;

        public UserCustomAction AddCommandAction(string name, string jsonProperties)
        {
            // Each call appends a new action, so calling twice with the same name creates two
            // actions.
            UserCustomAction action = Web.UserCustomActions.Add();

            AssignActionProperties(action, name, jsonProperties);

            return action;
        }

        public UserCustomAction UpdateCommandAction(Guid actionId, string name, string jsonProperties)
        {
            // In CSOM, GetById does not confirm the id exists until the context executes a query.
            UserCustomAction action = Web.UserCustomActions.GetById(actionId);

            AssignActionProperties(action, name, jsonProperties);

            return action;
        }

        public void UpdateCommandAction(UserCustomAction action, string jsonProperties)
        {
            // Keeps the current name; action.Name must already be loaded, or CSOM throws when it
            // is read.
            AssignActionProperties(action, action.Name, jsonProperties);
        }
    }
}
