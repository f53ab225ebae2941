/*
 * Writes list item values through the repositories named in an items-processing configuration, but
 * only when the base manager's CanProcess allows it. For each configured item, every data value is
 * passed to that item's repository together with the configuration's change log and database field
 * name, and the unit of work is saved after each one. SaveFormUpdates passes grouped form update
 * values to a FormUpdateErrorReporter built from the logger and a unit of work.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Calculating;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders.ItemsProcessingManagers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;

internal class ListItemFormUpdateManager : ItemsProcessingBaseManager
{
    internal ListItemFormUpdateManager(UnitOfWork unitOfWork, ClientContext clientContext, ILogger logger)
        : base(unitOfWork, clientContext, logger)
    {
    }

    protected void SaveFormUpdates(Dictionary<int, IList<ListItemFormUpdateValue>> aggregationsFieldValues, UnitOfWork unitOfWork)
    {
        var listItemsWithRelationships = new FormUpdateErrorReporter(Logger, unitOfWork);
        listItemsWithRelationships.ReportFormUpdateErrors(aggregationsFieldValues);
    }

    public override void Process(
        ItemsProcessingConfiguration groupedWithRelationshipsConfiguration,
        ListItemCollection items,
        IEnumerable<BaseListValue> dataValues)
    {
        if (CanProcess)
        {
            foreach (var item in groupedWithRelationshipsConfiguration.Items)
            {
                item.Repository.AddOrUpdate(dataValues, groupedWithRelationshipsConfiguration.ChangeLog, item.DataBaseFieldName);

                UnitOfWork.Save();
            }
        }
    }
}
