/*
 * Resolves the Owners, Members and Visitors default-group placeholders of a site to the title of
 * the matching associated group. One class serves all three keys through its attributes, with
 * DefaultGroupsRootPlaceHolder as their parent context. PrepareData queues a load of only the
 * group's Title and stores the group in the data source's shared data. Evaluate later reads that
 * stored group, so it must run after the queued load has been executed.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Linq;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts
{
    [PlaceHolderContextDefinition("Owners", Key = "[[@Site.DefaultGroups.Owners]]",
        ParentContext = typeof(DefaultGroupsRootPlaceHolder))]
    [PlaceHolderContextDefinition("Members", Key = "[[@Site.DefaultGroups.Members]]",
        ParentContext = typeof(DefaultGroupsRootPlaceHolder))]
    [PlaceHolderContextDefinition("Visitors", Key = "[[@Site.DefaultGroups.Visitors]]",
        ParentContext = typeof(DefaultGroupsRootPlaceHolder))]
    public class DefaultGroupsPlaceHolder : PlaceHolderContext
    {
        public DefaultGroupsPlaceHolder()
        {
        }

        public override bool PrepareData(ClientContext context, ExpressionDataSource dataSource,
            PlaceHoldersContextsProvider placeHoldersProvider)
        {
            if (!dataSource.SharedData.ContainsKey(GetSharedDataKey()))
            {
                // Takes the last dotted segment of the key: "[[@Site.DefaultGroups.Members]]"
                // loses its closing brackets and splits into segments ending in "Members".
                var placeHolderName = Key.TrimEnd(']').Split('.').Last();
                Group group = null;

                switch (placeHolderName)
                {
                    case "Owners":
                        group = context.Web.AssociatedOwnerGroup;
                        break;
                    case "Members":
                        group = context.Web.AssociatedMemberGroup;
                        break;
                    case "Visitors":
                        group = context.Web.AssociatedVisitorGroup;
                        break;
                    default:
                        throw new Exception($"Unexpected group PlaceHolder: {Key}");
                }

                context.Load(group, g => g.Title); // Only load what we use

                dataSource.SharedData[GetSharedDataKey()] = group;

                return true;
            }

            // False means an earlier call already stored this key's group, so nothing new was
            // queued.
            return false;
        }

        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            var owners = dataSource.SharedData[GetSharedDataKey()] as Group;

            Value = owners.Title;
        }

        private string GetSharedDataKey()
        {
            return Key + SPPartialEntitiesPlaceHolderContext.OLD_LIBRERY_SHARED_KEY;
        }
    }
}
