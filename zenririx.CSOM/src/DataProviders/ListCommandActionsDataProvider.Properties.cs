using Microsoft.SharePoint.Client;

namespace zenririx.CSOM.DataProviders
{
    public partial class ListCommandActionsDataProvider
    {
        /// <summary>
        /// Makes the action a command set of this component on the list, numbered from
        /// StartSequenceValue, and queues its update.
        /// </summary>
        private void SetCustomActionProperties(UserCustomAction action, string name, string jsonProperties)
        {
            action.Name = name;
            action.Title = name;
            action.Location = "ClientSideExtension.ListViewCommandSet.CommandBar";
            action.RegistrationType = UserCustomActionRegistrationType.List;
            action.RegistrationId = List.Id.ToString("B");
            action.Sequence = StartSequenceValue++;
            action.ClientSideComponentId = ClientSideComponentId;
            action.ClientSideComponentProperties = jsonProperties;
            action.Update();
        }
    }
}
