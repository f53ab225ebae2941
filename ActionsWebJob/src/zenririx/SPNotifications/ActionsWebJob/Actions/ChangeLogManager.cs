/*
 * Reads a list's changes since the change log's last token and sorts the changed item IDs into
 * items to load and items to delete. It records these in a ChangeLogConfiguration that the generic
 * base manager creates through the override below. The configuration's change token advances to
 * the last item change that was read.
 */
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.CAML;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPApps.Common.CamlQuery.Models;

namespace zenririx.SPNotifications.ActionsWebJob.Actions
{
    public class ChangeLogManager : GenericChangeLogManager<ChangeLogConfiguration>
    {
        public ChangeLogManager(
            DataAccess.Entities.ChangeLog changeLog, 
            string webUrl, 
            UnitOfWork unitOfWork, 
            ILogger logger) 
            : base(changeLog, webUrl, unitOfWork, logger)
        {
        }

        protected override ChangeLogConfiguration GetChangeLogConfiguration(CamlConfigurationModel camlConfigurationModel)
        {
            return new ChangeLogConfiguration(camlConfigurationModel);
        }

        protected override void ProcessChangeItems(ClientContext context, ChangeLogConfiguration configuration)
        {
            var dataProvider = new ListDataProvider(context);
            var token = this.changeLog.LastChangeToken;
            // Only changes after the stored LastChangeToken are requested.
            var changes = dataProvider.GetChanges(this.changeLog.ListId, this.GetChangeQuery(token));

            // The fields to fetch are the field names of all the change log's columns.
            configuration.SetViewFields(
                this.changeLog.Columns
                .Select(cl => cl.FieldName)
                .ToArray());

            foreach (Change change in changes)
            {
                var changeItem = change as ChangeItem;
                if (changeItem != null)
                {
                    // Additions, updates, renames and moves into the list are queued for loading.
                    // Deletions and moves away are queued for removal. Any other item change type
                    // is ignored.
                    switch (changeItem.ChangeType)
                    {
                        case ChangeType.Add:
                        case ChangeType.Update:
                        case ChangeType.Rename:
                        case ChangeType.MoveInto:
                            configuration.AddValue(changeItem.ItemId);
                            break;

                        case ChangeType.DeleteObject:
                        case ChangeType.MoveAway:
                            configuration.MarkForDelete(changeItem.ItemId);
                            break;
                    }

                    // The token moves even for ignored change types, because this line sits
                    // outside the switch. Changes that are not item changes never move it.
                    configuration.ChangeToken = changeItem.ChangeToken.StringValue;
                }
            }
        }
    }
}
