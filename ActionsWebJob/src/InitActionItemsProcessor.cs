/*
 * Item processor that writes collected item values into each configured database repository. It
 * also passes form update values to FormUpdateErrorReporter for error reporting.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders.ItemsProcessingManagers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System.Collections.Generic;

internal class InitActionItemsProcessor : ItemsProcessingBaseManager
{
    internal InitActionItemsProcessor(UnitOfWork unitOfWork, ClientContext clientContext, ILogger logger)
        : base(unitOfWork, clientContext, logger)
    {
    }

    /// <summary>
    /// Reports the form update errors
    /// </summary>
    /// <param name="valueCollections"></param>
    /// <param name="unitOfWork"></param>
    protected void PersistFormUpdates(Dictionary<int, IList<ListItemFormUpdateValue>> valueCollections, UnitOfWork unitOfWork)
    {
        // A new reporter is built on each call, using the caller's unit of work rather than the
        // base class one.
        var manager = new FormUpdateErrorReporter(this.Logger, unitOfWork);
        manager.ReportFormUpdateErrors(valueCollections);
    }

    public override void Process(ItemsProcessingConfiguration processingConfiguration, ListItemCollection listItemCollection, IEnumerable<BaseListValue> itemsValues)
    {
        // Nothing is written when CanProcess is false. Each configured element writes the same
        // values and change log into its own database field. Each is saved before the next begins,
        // so earlier writes persist if a later element fails.
        if (this.CanProcess)
        {
            foreach (var element in processingConfiguration.Items)
            {
                // Updates values in DB
                element.Repository.AddOrUpdate(itemsValues, processingConfiguration.ChangeLog, element.DataBaseFieldName);

                // Saves changes performed in DB
                this.UnitOfWork.Save();
            }
        }
    }
}
