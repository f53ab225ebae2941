/*
 * Builds the loop-check model shared by list-to-list calculations: the configuration reads one
 * column from its source list and writes one column into its target list. GetAffectedModel
 * assembles the source entry, a single target entry and a readable description from the
 * overridable helpers, so subclasses only supply a name and extra source fields. VerifySelf is
 * left unset, so these models are not tested against themselves.
 */
using System.Collections.Generic;
using zenririx.Common.ServiceData.BA;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers.Calculations
{
    internal abstract class ListContainerAffectedModelManager : CalculationBaseAffectedModelManager
    {
        /// <summary>
        /// Gets the affected model.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        public override AffectedModel GetAffectedModel(IRetrievableConfiguration configuration)
        {
            var modelToVerify = configuration as ListsContainerBase;
            var affectedModel = new AffectedModel
            {
                ConfigurationName = this.GetConfigurationName(configuration),
                AffectedSourceList = new AffectedListModel
                {
                    ListUrl = modelToVerify.SourceListUrl,
                    Fields = GetAffectedSourceFields(modelToVerify)
                },
                AffectedTargetList = new List<AffectedListModel>
                {
                    new AffectedListModel
                    {
                        Description = GetAffectedListModelDescription(modelToVerify),
                        ListUrl = modelToVerify.TargetListUrl,
                        Fields = GetAffectedTargetFields(modelToVerify)
                    }
                }
            };
            return affectedModel;
        }

        /// <summary>
        /// Gets the affected source fields.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        protected override List<string> GetAffectedSourceFields(CalculationBase configuration)
        {
            var modelToVerify = configuration as ListsContainerBase;
            var fields = new List<string>();
                // An empty or null SourceColumnName falls back to "ID", so this method returns
                // exactly one field before subclasses add their own.
                var sourceColumnName = !string.IsNullOrEmpty(modelToVerify.SourceColumnName)
                    ? modelToVerify.SourceColumnName
                    : "ID";
            fields.Add(sourceColumnName);

            return fields;
        }

        /// <summary>
        /// Gets the affected target fields.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        protected override List<string> GetAffectedTargetFields(CalculationBase configuration)
        {
            var modelToVerify = configuration as ListsContainerBase;
            var fields = new List<string>
            {
                modelToVerify.TargetColumnName
            };

            // The target column is always listed; the version label is added only when
            // IncrementVersion is true, e.g. ["Total", version label].
            fields = this.Ensure_UIVersion(configuration, fields);
            return fields;
        }

        /// <summary>
        /// Gets the affected list model description.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        protected override string GetAffectedListModelDescription(CalculationBase configuration)
        {
            var listsContainer = configuration as ListsContainerBase;
            string test = listsContainer.TargetListUrl;
            // Without "Lists" in the URL, the text starts at the last slash, e.g. "/sites/a/Shared
            // Documents" gives "/Shared Documents".
            string splitURL = test.Substring(test.LastIndexOf("/"));
            if (test.Contains("Lists"))
            {
                // With "Lists" present, the text starts one character before the last "Lists", at
                // its slash, e.g. "/sites/a/Lists/Tasks" gives "/Lists/Tasks".
                splitURL = test.Substring(test.LastIndexOf("Lists") - 1);
            }

            // Produces text such as '/Lists/Tasks', column 'Total', shown alongside the
            // configuration name.
            return "'" + splitURL + "', column '" + listsContainer.TargetColumnName + "'";
        }
    }
}
