/*
 * Describes a calculated expression for loop checks: the expression both reads from and writes to
 * the same list, its TargetListUrl, so the source and target entries share that URL. Source fields
 * come from resolving the expression's field placeholders against the list's real fields over a
 * SharePoint client context. Target fields are the result column, plus the version label when
 * IncrementVersion is set. Because VerifySelf mirrors IncrementVersion, the loop manager tests
 * such a configuration against itself, since writing a new version counts as a change to the list
 * it reads.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.Common.ServiceData.BA;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using System.Linq;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System;

namespace zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers.Calculations
{
    internal class CalculatedExpressionAffectedModelManager : CalculationBaseAffectedModelManager
    {
        public override AffectedModel GetAffectedModel(IRetrievableConfiguration configuration)
        {
            var modelToVerify = configuration as CalculatedExpression;


            var affectedModel = new AffectedModel()
            {
                VerifySelf = modelToVerify.IncrementVersion,
                ConfigurationName = this.GetConfigurationName(configuration),
                AffectedSourceList = new AffectedListModel()
                {
                    ListUrl = modelToVerify.TargetListUrl,
                    Fields = GetAffectedSourceFields(modelToVerify),
                },
                AffectedTargetList = new List<AffectedListModel>
                {
                    new AffectedListModel()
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
            // Created before the try so that a failure anywhere in loading returns an empty list
            // instead of propagating; fields are added only in the last step.
            var fields = new List<string>();

            try
            {
                var calculatedExpressionModel = configuration as CalculatedExpression;
                // A context is built from the configuration itself and is used to read the target
                // list's field definitions by TargetListId.
                var webProviderConfiguration = new ClientContextProvider(configuration, true);
                var clientContext = webProviderConfiguration.GetContext();

                var listDataProvider = new ListDataProvider(calculatedExpressionModel.TargetListId, clientContext);
                var tt = listDataProvider.LoadListFields();

                // The placeholders are first prepared from the expression text and then matched
                // against the loaded list fields; the Key of each returned entry becomes a source
                // field name.
                var placeHoldersLoader = new FieldPlaceHolderLoader();
                placeHoldersLoader.PrepareFieldPlaceHolders(calculatedExpressionModel.Expression);
                var fieldAllPlaceHolders = placeHoldersLoader.LoadFieldPlaceHolders(tt, out bool wasUpdated);


                fields.AddRange(fieldAllPlaceHolders.Select(x => x.Key).ToList());
                
            }
            catch (Exception e)
            {
                // Any exception is swallowed after logging, and the method still returns the empty
                // list. The telemetry entry records the configuration's id, web and list URLs,
                // expression text, target column and version flag, so the failing expression can
                // be identified.
                var calculatedExpressionModel = configuration as CalculatedExpression;
                
                var additionalProperties = new Dictionary<string, string>
                {
                    {"Message", "Failed to load affected source fields for Calculated Expression" },

                    { "CalculatedExpressionId", calculatedExpressionModel.Id.ToString()},
                    { nameof(calculatedExpressionModel.WebUrl), calculatedExpressionModel.WebUrl},
                    { "ExpressionCode", calculatedExpressionModel.Expression},
                    { nameof(calculatedExpressionModel.TargetListId), calculatedExpressionModel.TargetListId.ToString()},
                    { nameof(calculatedExpressionModel.TargetListUrl), calculatedExpressionModel.TargetListUrl},
                    { nameof(calculatedExpressionModel.TargetColumnName), calculatedExpressionModel.TargetColumnName},
                    { nameof(calculatedExpressionModel.TargetColumnType), calculatedExpressionModel.TargetColumnType},
                    { nameof(calculatedExpressionModel.IncrementVersion), calculatedExpressionModel.IncrementVersion.ToString()},
                };

                var telemetryInfo = new TelemetryInfo()
                {
                    Properties = additionalProperties
                };
                TelemetryLogger.TrackException(e, telemetryInfo);
            }
            return fields;
        }

        /// <summary>
        /// Gets the affected target fields.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        protected override List<string> GetAffectedTargetFields(CalculationBase configuration)
        {
            var calculatedExpressionModel = configuration as CalculatedExpression;
            var fields = new List<string>
            {
                calculatedExpressionModel.TargetColumnName
            };

            // Ensure_UIVersion appends the version label field only when IncrementVersion is true,
            // so a versioning expression is also seen as writing to that field.
            fields = this.Ensure_UIVersion(configuration, fields);
            return fields;
        }

        /// <summary>
        /// Gets the configuration name.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        protected override string GetConfigurationName(IRetrievableConfiguration configuration)
        {
            // A fixed name is used, whatever the configuration holds.
            return "fx Expression";
        }

        /// <summary>
        /// Gets the affected list model description.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        protected override string GetAffectedListModelDescription(CalculationBase configuration)
        {
            var calculatedExpressionModel = configuration as CalculatedExpression;

            string test = calculatedExpressionModel.TargetListUrl;
            string splitURL = test.Substring(test.LastIndexOf("/")-1);
            // When the URL contains "Lists", the description starts at the slash before the last
            // "Lists", e.g. "/sites/a/Lists/Tasks" gives "/Lists/Tasks".
            if (test.Contains("Lists"))
            {
                splitURL = test.Substring(test.LastIndexOf("Lists")-1);
            }

            // With that example and a TargetColumnName of Total, the result is '/Lists/Tasks',
            // column 'Total'.
            return "'" + splitURL + "', column '" + calculatedExpressionModel.TargetColumnName + "'";
        }
    }
}
