using Microsoft.SharePoint.Client;

namespace zenririx.PartnerPortal.Shared.Providers
{
    public static partial class SolutionConfigurationArtifactsProvider
    {
        /// <summary>
        /// Gives the folder its own permissions, held only by the web's owners group (full control).
        /// A folder that already has its own permissions is left as it is.
        /// </summary>
        private static void RestrictToOwners(ClientContext context, Folder folder)
        {
            ListItem folderItem = folder.ListItemAllFields;
            Group owners = context.Web.AssociatedOwnerGroup;
            context.Load(folderItem, i => i.HasUniqueRoleAssignments);
            context.Load(owners, g => g.Id);
            context.ExecuteQueryRetry();

            if (folderItem.HasUniqueRoleAssignments)
            {
                return;
            }

            folderItem.BreakRoleInheritance(false, true);
            var bindings = new RoleDefinitionBindingCollection(context);
            bindings.Add(context.Web.RoleDefinitions.GetByType(RoleType.Administrator));
            folderItem.RoleAssignments.Add(owners, bindings);
            context.ExecuteQueryRetry();
        }
    }
}
