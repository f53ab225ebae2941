/*
 * Checks how the flow engine evaluates placeholders in the settings of a flow's steps. Most tests
 * run a flow on item 1 of a new test site through FlowRun and then read the titles of the list's
 * items. The last test builds three lists linked by lookups and evaluates a placeholder that
 * follows the chain from list to list.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.CSOM.Normalizers;
using zenririx.SPApps.Common.ServerActions.Actions.AddListItem;
using zenririx.SPApps.Common.ServerActions.Actions.InitializeVariables;
using zenririx.SPApps.Common.ServerActions.Actions.UpdateListItem;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPNotifications.Common.Expressions.PlaceHolders;
using zenririx.Tests.Actions;
using zenririx.Tests.CSOM;

namespace zenririx.Tests.Expressions
{
    /// <summary>
    /// Placeholders of the item's fields in an action's settings, evaluated by the flow engine
    /// (FlowRun: TestSite.Tasks, item 1 'A', Score 5, Owner Anna, City Oslo), and the lookup
    /// chain of a lookup field placeholder.
    /// </summary>
    public class ExpressionsInFlowsTests
    {
        /// <summary>Item 2's title after a flow on item 1 that sets it to the expression.</summary>
        private static string TitleSetTo(string expression)
        {
            // Each call makes a new site, so changes to item 2 from earlier calls never carry
            // over.
            var site = FlowRun.NewSite();
            // A single UPDATE_LIST_ITEM step writes the expression into the Title of item 2 while
            // the flow runs on item 1.
            var run = FlowRun.Run(site, 1, FlowRun.Data<UpdateListItemActionData>("{'ActionType':'UPDATE_LIST_ITEM','type':'Action','Title':'Set','ListUrl':'" +
                FlowRun.TasksUrl(site) + "','ListUrlType':'CURRENTSITE','ContentTypeId':'0x01','ListItemId':'2','UpdateBehavior':2,'FieldsData':{'Title':'" + expression + "'}}"));
            // run.ToString() is the assertion message, so a failed run shows its details.
            Assert.True(run.Succeeded, run.ToString());
            // Items maps each item's id to its title.
            return run.Items()[2];
        }

        [Theory]
        [InlineData("{{Owner}}", "Anna")] // a person field gives the person's name
        [InlineData("{{Score}}", "5")]    // a number field gives the number
        public void AFieldPlaceholderGivesTheFieldsValue(string placeholder, string value)
        {
            Assert.Equal(value, TitleSetTo(placeholder));
        }

        [Fact]
        public void AContextPlaceholderGivesItsValueInTextAndInAPowerExpression()
        {
            // @Item.Id is the id of the item the flow runs on, 1, not of the updated item 2.
            Assert.Equal("Item 1", TitleSetTo("Item {{[[@Item.Id]]}}"));
            // In a power expression, Title A and the id 1 join as text, giving A1.
            Assert.Equal("A1", TitleSetTo("={{Title}} + {{[[@Item.Id]]}}"));
        }

        [Fact]
        public void AFunctionInAStepGetsTheFieldItsArgumentNames()
        {
            // The Replace adds a time zone bias to the web titled Projects, so UTCToLocalTime has
            // an offset to apply. It relies on that exact text: if the text differs, nothing is
            // replaced and no bias is set.
            var site = TestSite.Create(TestSite.Tasks.Replace("'Title': 'Projects',", "'Title': 'Projects', 'TimeZoneBias': -120,"));
            var run = FlowRun.Run(site, 1, FlowRun.Data<UpdateListItemActionData>("{'ActionType':'UPDATE_LIST_ITEM','type':'Action','Title':'Set','ListUrl':'" +
                FlowRun.TasksUrl(site) + "','ListUrlType':'CURRENTSITE','ContentTypeId':'0x01','ListItemId':'2','UpdateBehavior':2,'FieldsData':{'Title':'{{[[@Functions.UTCToLocalTime({{[[Due]]}})]]}}'}}"));
            Assert.True(run.Succeeded, run.ToString());
            Assert.Equal("05/01/2024 02:00:00", run.Items()[2]);
        }

        [Fact]
        public void ALaterStepReadsAnEarlierStepsOutputAndTheRunsVariables()
        {
            var site = FlowRun.NewSite();
            // Step Init stores Title A in the variable who, and step Add, whose InternalName is
            // Add, creates item 6. Step Set reads both through @Actions.Add.ItemID and
            // @Variables.who, giving "Added 6 by A".
            var run = FlowRun.Run(site, 1, FlowRun.Data<InitializeVariablesActionData>("{'ActionType':'INITALIZE_VARIABLES','type':'Action','Title':'Init'," +
                "'Variables':[{'VariableName':'who','Value':'{{Title}}'}]}"), FlowRun.Data<AddListItemActionData>("{'ActionType':'ADD_LIST_ITEM','type':'Action','Title':'Add','InternalName':'Add','ListUrl':'" +
                FlowRun.TasksUrl(site) + "','ListUrlType':'CURRENTSITE','Folder':'','ContentTypeId':'0x01','FieldsData':{'Title':'New'}}"),
                FlowRun.Data<UpdateListItemActionData>("{'ActionType':'UPDATE_LIST_ITEM','type':'Action','Title':'Set','ListUrl':'" + FlowRun.TasksUrl(site) +
                "','ListUrlType':'CURRENTSITE','ContentTypeId':'0x01','ListItemId':'2','UpdateBehavior':2,'FieldsData':{'Title':'Added {{[[@Actions.Add.ItemID]]}} by {{[[@Variables.who]]}}'}}"));
            Assert.True(run.Succeeded, run.ToString());
            Assert.Equal("Added 6 by A", run.Items()[2]);
        }

        [Fact]
        public void AnEmptySettingIsEmptyText()
        {
            var site = FlowRun.NewSite();
            // Folder is empty, so the new item, id 6, is added at the list's root with the given
            // title.
            var run = FlowRun.Run(site, 1, FlowRun.Data<AddListItemActionData>("{'ActionType':'ADD_LIST_ITEM','type':'Action','Title':'Add','ListUrl':'" +
                FlowRun.TasksUrl(site) + "','ListUrlType':'CURRENTSITE','Folder':'','ContentTypeId':'0x01','FieldsData':{'Title':'In the root'}}"));
            Assert.True(run.Succeeded, run.ToString());
            Assert.Equal("In the root", run.Items()[6]);
        }

        /// <summary>
        /// Tasks.City looks up Cities by its Id, and Cities.Country looks up Countries. Item A's
        /// City is item 1, Oslo, whose Country is item 2, Norway, whose Code is NO.
        /// </summary>
        private const string Chain = @"{ 'Webs': [ { 'Title': 'Chain', 'Lists': [
    { 'Title': 'Countries', 'Id': '1b0b5a0e-5f0e-4b8a-9d36-2f1a4c5e7d02', 'Fields': [ { 'InternalName': 'Code', 'Type': 'Text' } ],
      'Items': [ { 'Id': 1, 'Values': { 'Title': 'Sweden', 'Code': 'SE' } }, { 'Id': 2, 'Values': { 'Title': 'Norway', 'Code': 'NO' } } ] },
    { 'Title': 'Cities', 'Id': '2b0b5a0e-5f0e-4b8a-9d36-2f1a4c5e7d03',
      'Fields': [ { 'InternalName': 'Country', 'Type': 'Lookup', 'LookupList': '1b0b5a0e-5f0e-4b8a-9d36-2f1a4c5e7d02' } ],
      'Items': [ { 'Id': 1, 'Values': { 'Title': 'Oslo', 'Country': { 'LookupId': 2, 'LookupValue': 'Norway' } } } ] },
    { 'Title': 'Tasks', 'Fields': [ { 'InternalName': 'City', 'Type': 'Lookup', 'LookupList': '2b0b5a0e-5f0e-4b8a-9d36-2f1a4c5e7d03' } ],
      'Items': [ { 'Id': 1, 'Values': { 'Title': 'A', 'City': { 'LookupId': 1, 'LookupValue': 'Oslo' } } } ] } ] } ] }";

        /// <summary>
        /// "City.Country.Code": the item's City, that city's Country, that country's Code — read
        /// list by list by the lookup placeholder (in formula expressions, where chains resolve).
        /// </summary>
        [Fact]
        public void ALookupPathReadsThroughTheLookedUpLists()
        {
            using (var ctx = new ClientContext(TestSite.Create(Chain)))
            {
                var list = ctx.Web.Lists.GetByTitle("Tasks");
                var item = list.GetItemById(1);
                ctx.Load(list, l => l.Id);
                ctx.Load(item);
                ctx.Load(list.Fields);
                ctx.ExecuteQuery();
                var city = list.Fields.Single(f => f.InternalName == "City");
                var retrievers = new ColumnDataRetriversProvider();
                // Only City gets a retriever and field info; the Country and Code steps of the
                // path are read from the looked-up lists.
                retrievers.GetRetrivers(ctx, new List<string> { "City" }, new List<string> { city.TypeAsString }, list.Id);
                var dataSource = new ExpressionDataSource
                {
                    ItemId = 1, ListId = list.Id, WebUrl = ctx.Url,
                    FieldValues = new Dictionary<string, string> { { "City", (string)new RawValueConvertersFactory(ConverterTypes.ToRaw).GetFieldConverter(city.TypeAsString, "City", new ListItemValuesProvider(item).GetFieldValues()["City"], null).Convert() } },
                    AdditionalFieldInfo = new Dictionary<string, string> { { "City", retrievers.GetFieldInfo("City") } },
                    OriginalFieldValues = new Dictionary<string, string>(), SharedData = new Dictionary<string, object>(), ItemRelatedData = new Dictionary<string, object>()
                };
                var provider = new NotificationsPlaceHoldersContextsProvider(new FieldsPlaceHoldersFactory(
                    new Dictionary<string, FieldInfo> { { "City", FieldsInfoProvider.CreateFromSPField(city) } }), ExpressionAcceleratorType.FormulaAccelerator);
                var expression = new Expression(new ExpressionModel("{{City.Country.Code}} of {{City.Title}}"), provider);
                expression.PrepareDataForEvaluation(ctx, dataSource);
                // City.Title reads the looked-up city's own title, so the text becomes "NO of
                // Oslo".
                Assert.Equal("NO of Oslo", expression.EvaluateExpression(dataSource).EvaluationResult);
            }
        }
    }
}
