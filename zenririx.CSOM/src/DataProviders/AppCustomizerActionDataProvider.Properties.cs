using Microsoft.SharePoint.Client;

namespace zenririx.CSOM.DataProviders
{
    public partial class AppCustomizerActionDataProvider
    {
        /// <summary>
        /// Makes the action an application customizer of this component with the given name and
        /// properties, and queues its update.
        /// </summary>
        private void AssignActionProperties(UserCustomAction action, string name, string jsonProperties)
        {
            action.Name = name;
            action.Title = name;
            action.Location = "ClientSideExtension.ApplicationCustomizer";
            action.ClientSideComponentId = ClientSideComponentId;
            action.ClientSideComponentProperties = jsonProperties;
            action.Update();
        }
    }
}
