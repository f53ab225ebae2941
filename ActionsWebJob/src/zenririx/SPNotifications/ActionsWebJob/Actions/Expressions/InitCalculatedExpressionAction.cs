/*
 * Runs the first, full calculation of a calculated expression over its target SharePoint list.
 * ProcessData first loads extra information about the target column through an app-principal
 * context and saves it on the entity. It then reads the field placeholders in the expression text
 * and turns them into the list columns to load. A CalculatedExpressionProcessor is handed to the
 * base PopulateData. While it runs, the processor reports progress, which is written into the
 * expression's Info and saved. The base class reads and extends the expression's change-log column
 * references through the two overrides at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using zenririx.SPApps.Common.ServerUtilities.Extensions;
using zenririx.SPApps.Common.ServerUtilities.Logger;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Calculating;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;
using ClientContext = Microsoft.SharePoint.Client.ClientContext;
using zenririx.SPNotifications.Common.Providers;
using zenririx.Common.ServiceData.Calculations;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Expressions
{
    public class InitCalculatedExpressionAction : ListValuesBaseInitAction<CalculatedExpression>
    {
        public override void ProcessData(CalculatedExpression expression, UnitOfWork unitOfWork, Action action, bool wasFailed)
        {
            // The logger is replaced on every call with one bound to this expression and action,
            // so every later LogEvent, and the processor built below, report against them.
            this.Logger = new CalculatedExpressionAction(expression, action, this.GetActionName());

            this.Logger.LogEvent("Init action data loading");

            // The target column data is found and saved before the calculation starts, so it is
            // stored even if the population step fails later.
            this.InitTargetFieldAdditionalInfo(expression, unitOfWork);
            this.Logger.LogEvent("Target column info loaded");

            this.Logger.LogEvent("Initializing calculation");
            this.InitCalculatedExpression(expression, unitOfWork);
            this.Logger.LogEvent("Init action data loading complete");
        }

        protected override CalculatedExpression LoadCalculationEntity(UnitOfWork unitOfWork, Action action)
        {
            return unitOfWork.CalculatedExpressionActionRepository.GetExpressionByActionId(action.Id);
        }

        protected void InitTargetFieldAdditionalInfo(CalculatedExpression expressionEntity, UnitOfWork unitOfWork)
        {
            using (ClientContext context = this.GetAppPrincipalContext(expressionEntity))
            {
                ColumnDataRetrieversFactory columnDataRetrieversFactory = new ColumnDataRetrieversFactory();
                RetrieveDataInfo retriveDataInfo = new RetrieveDataInfo
                {
                    ListId = expressionEntity.TargetListId,
                    FieldName = expressionEntity.TargetColumnName
                };
                // The retriever is chosen by the target column's type, and RetrieveDataInfo tells
                // it which list and field to read.
                IColumnDataRetriever columnDataRetriever = columnDataRetrieversFactory.GetAddtitionalColumnInfoRetrieverByFieldType(expressionEntity.TargetColumnType, retriveDataInfo);

                // ExecuteQueryRetry runs only when PrepareData returns true. Otherwise
                // GetColumnInfo is read with no server round trip.
                if (columnDataRetriever.PrepareData(context))
                {
                    context.ExecuteQueryRetry();
                }

                expressionEntity.TargetColumnData = columnDataRetriever.GetColumnInfo();
                // This save goes through the unit of work shared with the caller, so any other
                // pending changes in it are written at the same time.
                unitOfWork.Save();
            }
        }

        protected void InitCalculatedExpression(CalculatedExpression expressionEntity, UnitOfWork unitOfWork)
        {
            // Two contexts are open for the whole calculation: the one from the base
            // GetClientContext goes to PopulateData and the processor, and the app-principal one
            // reads list fields and is also passed to the processor.
            using (ClientContext context = this.GetClientContext(expressionEntity))
            using (ClientContext appOnlyContext = this.GetAppPrincipalContext(expressionEntity))
            {
                // The target column is always requested through AdditionalRetriveColumns, even
                // when the expression does not reference it.
                ListDataInfo listData = new ListDataInfo
                {
                    TenantId = expressionEntity.TenantId,
                    ListId = expressionEntity.TargetListId,
                    ListUrl = expressionEntity.TargetListUrl,
                    WebUrl = expressionEntity.WebUrl,
                    AdditionalRetriveColumns = new List<string>() { expressionEntity.TargetColumnName },
                    Columns = new List<ListDataColumnInfo>()
                };

                ListDataProvider dataProvider = new ListDataProvider(expressionEntity.TargetListId, appOnlyContext);

                var calculationListFields = dataProvider.LoadListFields();

                FieldPlaceHolderLoader fieldPlaceHoldersLoader = new FieldPlaceHolderLoader();
                // The placeholders are parsed out of the expression text first.
                // LoadFieldPlaceHolders then matches them against the list's real fields to get
                // each field's type.
                fieldPlaceHoldersLoader.PrepareFieldPlaceHolders(expressionEntity.Expression);

                bool placeHoldersIsNotResolved;
                IEnumerable<FieldPlaceHolderContext> expressionPlaceHolders =
                    fieldPlaceHoldersLoader.LoadFieldPlaceHolders(calculationListFields, out placeHoldersIsNotResolved);

                // One column is added for each resolved placeholder, keyed by the placeholder key.
                // For example, an expression using two fields gives two columns, each with the
                // field type the list reports.
                if (expressionPlaceHolders.Any())
                {
                    foreach (FieldPlaceHolderContext placeHolderContext in expressionPlaceHolders)
                    {
                        ListDataColumnInfo column = new ListDataColumnInfo
                        {
                            FieldName = placeHolderContext.Key,
                            FieldType = placeHolderContext.FieldInfo.FieldType
                        };
                        listData.Columns.Add(column);
                    }
                }
                else
                {
                    // add a dummy column
                    ListDataColumnInfo column = new ListDataColumnInfo
                    {
                        FieldName = "ID",
                        FieldType = "Int"
                    };
                    // An expression with no field placeholders still gets one column, ID of type
                    // Int, so the list data request is never made with an empty column set.
                    listData.Columns.Add(column);
                }

                List<ListDataInfo> dataInfo = new List<ListDataInfo>
                {
                    listData
                };

                CalculatedExpressionProcessor itemsUpdater = new CalculatedExpressionProcessor(unitOfWork, context, expressionEntity, appOnlyContext, this.Logger);
                // Info is parsed once, and the same InfoModel instance is changed by every
                // progress report from the processor.
                var infoAdditionalModel = InfoModel.FromJson(expressionEntity.Info);
                itemsUpdater.NotifyCountOfProcessedItems += count => { this.SetCountOfProcessedItems(count, infoAdditionalModel); };

                // ForceLoad is set to true, and the single ListDataInfo built above is the only
                // list that PopulateData loads.
                InitActionPopulateDataConfiguration configuration = new InitActionPopulateDataConfiguration
                {
                    Context = context,
                    ActionType = ActionType.Expression,
                    ForceLoad = true,
                    ListsDataInfo = dataInfo,
                    ItemsUpdater = itemsUpdater
                };

                this.PopulateData(configuration);
            }
        }

        protected ClientContext GetAppPrincipalContext(CalculatedExpression expressionEntity)
        {
            ClientContextProvider clientContextProvider = new ClientContextProvider(expressionEntity, false);
            return clientContextProvider.GetContext();
        }

        protected override List<ChangeLogColumnReference> GetChangelogReferences(InitActionPopulateDataConfiguration configuration)
        {
            // Returns a new list holding the references the entity has now. Adding to that list
            // does not add to the entity.
            return this.CalculationEntity.ChangeLogColumnRefs.ToList();
        }

        protected override void AddColumnReferencesToEntity(InitActionPopulateDataConfiguration configuration, List<ChangeLogColumnReference> columnReferences)
        {
            // New references are attached to the entity and saved at once through the base class's
            // UnitOfWork.
            columnReferences.ForEach(columnReference => this.CalculationEntity.ChangeLogColumnRefs.Add(columnReference));
            this.UnitOfWork.Save();
        }

        /// <summary>
        /// Keeps the count of items processed so far in the expression's Info (InitComplete keeps it
        /// when the initialization completes) and saves it, so the progress is seen while it runs.
        /// </summary>
        private void SetCountOfProcessedItems(int count, InfoModel infoModel)
        {
            infoModel.ItemsProcessed = count;
            // The whole model is serialized back, so every other Info field is written with the
            // value it had when Info was parsed at the start of InitCalculatedExpression.
            CalculationEntity.Info = infoModel.ToJson();
            UnitOfWork.Save();
        }
    }
}
