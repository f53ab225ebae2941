/*
 * Describes an fx expression for loop verification. The expression reads and writes the same list,
 * so both the source entry and the single target entry use its target list URL. Source fields are
 * found by loading the list's fields over a client context and keeping the field placeholders the
 * expression refers to. Target fields are the target column, plus the version label field when the
 * version is incremented.
 */
using zenririx.Common.ServiceData.BA;
using zenririx.CSOM;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using zenririx.SPNotifications.DataAccess.Entities.Calculations;
using zenririx.SPNotifications.Entities;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPApps.Common.ServerUtilities.Logger;

namespace zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers.Calculations
{
    internal class CalculatedExpressionAffectedModelManager : CalculationBaseAffectedModelManager
    {
        public override AffectedModel GetAffectedModel(IRetrievableConfiguration configuration)
        {
            var calculatedExpression = configuration as CalculatedExpression;
            // Unlike the list-container managers, this model sets VerifySelf from
            // IncrementVersion, because the source and the target are the same list.
            var affectedModel = new AffectedModel
            {
                VerifySelf = calculatedExpression.IncrementVersion,
                ConfigurationName = GetConfigurationName(configuration),
                AffectedSourceList = new AffectedListModel
                {
                    ListUrl = calculatedExpression.TargetListUrl,
                    Fields = GetAffectedSourceFields(calculatedExpression),
                },
                AffectedTargetList = new List<AffectedListModel>()
                {
                    new AffectedListModel
                    {
                        Description = GetAffectedListModelDescription(calculatedExpression),
                        ListUrl = calculatedExpression.TargetListUrl,
                        Fields = GetAffectedTargetFields(calculatedExpression),
                    }
                }
            };
            return affectedModel;
        }

        protected override List<string> GetAffectedSourceFields(CalculationBase configuration)
        {
            var result = new List<string>();
            try
            {
                var calculatedExpression = configuration as CalculatedExpression;
                // Loading the list's fields needs a live SharePoint context, so building this
                // model makes a remote call every time.
                var clientContext = new ClientContextProvider(configuration as IRetrievableConfiguration, true).GetContext();
                var listDataProvider = new ListDataProvider(calculatedExpression.TargetListId, clientContext);
                var fields = listDataProvider.LoadListFields();

                // The loader first collects the placeholders written in the expression, then
                // resolves them against the list's fields. Only the keys of the resolved fields
                // are kept, and the out flag about the current item is ignored.
                var placeHolderLoader = new FieldPlaceHolderLoader();
                placeHolderLoader.PrepareFieldPlaceHolders(calculatedExpression.Expression);
                bool dependsOnCurrentItem;
                result.AddRange(placeHolderLoader.LoadFieldPlaceHolders(fields, out dependsOnCurrentItem).Select(x => x.Key).ToList());
            }
            catch (Exception ex)
            {
                // On any failure, the exception and the expression's settings are sent to
                // telemetry. The method then returns an empty list, because AddRange is the last
                // step in the try block, so the model is still built, just without source fields.
                var calculatedExpression = configuration as CalculatedExpression;
                var telemetry = new TelemetryInfo
                {
                    Properties = new Dictionary<string, string>()
                    {
                        { "Message", "Failed to load affected source fields for Calculated Expression" },
                        { "CalculatedExpressionId", calculatedExpression.Id.ToString() },
                        { "WebUrl", calculatedExpression.WebUrl },
                        { "ExpressionCode", calculatedExpression.Expression },
                        { "TargetListId", calculatedExpression.TargetListId.ToString() },
                        { "TargetListUrl", calculatedExpression.TargetListUrl },
                        { "TargetColumnName", calculatedExpression.TargetColumnName },
                        { "TargetColumnType", calculatedExpression.TargetColumnType },
                        { "IncrementVersion", calculatedExpression.IncrementVersion.ToString() },
                    },
                };
                TelemetryLogger.TrackException(ex, telemetry);
            }
            return result;
        }

        protected override List<string> GetAffectedTargetFields(CalculationBase configuration)
        {
            var calculatedExpression = configuration as CalculatedExpression;
            var fields = new List<string>()
            {
                calculatedExpression.TargetColumnName,
            };
            // Appends the version label field when IncrementVersion is set. For example, column
            // 'Total' with increment on gives 'Total' followed by the version label.
            fields = this.Ensure_UIVersion(configuration, fields);
            return fields;
        }

        protected override string GetConfigurationName(IRetrievableConfiguration configuration)
        {
            // A fixed name, so no database lookup is needed here, unlike the aggregation manager.
            return "fx Expression";
        }

        protected override string GetAffectedListModelDescription(CalculationBase configuration)
        {
            var calculatedExpression = configuration as CalculatedExpression;
            // Produces text of the form 'list', column 'name', using the display form of the
            // target list URL.
            return $"'{LoopVerificationManager.GetListDisplayUrl(calculatedExpression.TargetListUrl)}', column '{calculatedExpression.TargetColumnName}'";
        }
    }
}
