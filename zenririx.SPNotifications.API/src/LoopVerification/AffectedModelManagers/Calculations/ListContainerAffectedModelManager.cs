/*
 * Builds the affected model for calculations that read from one list and write to another. The
 * source entry lists the fields whose changes feed the calculation, and the single target entry
 * lists the column written plus the version label when the version is raised. Subclasses call the
 * base source-field method, extend the list it returns, and supply their own configuration name.
 */
using zenririx.Common.ServiceData.BA;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.Common.Utilities;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Entities.Calculations;
using zenririx.SPNotifications.DataAccess.Entities.CalculationsSets;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.DataAccess.Entities.ShapingServices;
using System.Collections.Generic;

namespace zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers.Calculations
{
    internal abstract class ListContainerAffectedModelManager : CalculationBaseAffectedModelManager
    {
        /// <summary>
        /// VerifySelf is left at its default here. Because GetAffectedSourceFields is virtual, this
        /// builder runs the subclass overrides.
        /// </summary>
        public override AffectedModel GetAffectedModel(IRetrievableConfiguration configuration)
        {
            var listsContainer = configuration as ListsContainerBase;
            var affectedModel = new AffectedModel
            {
                ConfigurationName = GetConfigurationName(configuration),
                AffectedSourceList = new AffectedListModel
                {
                    ListUrl = listsContainer.SourceListUrl,
                    Fields = GetAffectedSourceFields(listsContainer),
                },
                AffectedTargetList = new List<AffectedListModel>()
                {
                    new AffectedListModel
                    {
                        Description = GetAffectedListModelDescription(listsContainer),
                        ListUrl = listsContainer.TargetListUrl,
                        Fields = GetAffectedTargetFields(listsContainer),
                    }
                }
            };
            return affectedModel;
        }

        protected override List<string> GetAffectedSourceFields(CalculationBase configuration)
        {
            var listsContainer = configuration as ListsContainerBase;
            var fields = new List<string>();
            // Falls back to ID when no source column is set. For example, an empty
            // SourceColumnName gives just ID, while 'Project' gives just 'Project'.
            var lookupFieldName = string.IsNullOrEmpty(listsContainer.SourceColumnName) ? "ID" : listsContainer.SourceColumnName;
            fields.Add(lookupFieldName);
            return fields;
        }

        protected override List<string> GetAffectedTargetFields(CalculationBase configuration)
        {
            var calculation = configuration as ListsContainerBase;
            var fields = new List<string>()
            {
                calculation.TargetColumnName,
            };
            // The target entry holds one column, plus the version label when IncrementVersion is
            // set.
            fields = this.Ensure_UIVersion(configuration, fields);
            return fields;
        }

        protected override string GetAffectedListModelDescription(CalculationBase configuration)
        {
            var calculation = configuration as ListsContainerBase;
            // Produces the same wording as the expression manager, built from the target list's
            // display URL and the target column.
            return $"'{LoopVerificationManager.GetListDisplayUrl(calculation.TargetListUrl)}', column '{calculation.TargetColumnName}'";
        }
    }
}
