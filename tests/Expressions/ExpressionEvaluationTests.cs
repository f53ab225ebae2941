/*
 * Expression tests that read item 1 of the Tasks list on a fresh test site and evaluate code
 * against its values, using the same steps the actions take. Field values are converted to raw
 * strings by field type, field details come from the column data retrievers, and placeholders
 * resolve through a factory built from the list's fields. Evaluate returns the raw result object,
 * so tests can compare strings, booleans or the exception raised. Two tests do not use Evaluate:
 * one resolves function contexts by name, and one evaluates a nested expression inside a CAML
 * filter and runs the resulting query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.CSOM.Normalizers;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPNotifications.Common.Expressions.PlaceHolders;
using zenririx.SPNotifications.SAWebJob.Expressions.Managers;
using zenririx.Tests.CSOM;

namespace zenririx.Tests.Expressions
{
    /// <summary>
    /// 019's expressions on the values of a list item of the SharePoint stand-in: field placeholders
    /// resolved through FieldsPlaceHoldersFactory, then substituted (plain text) or run by Jint
    /// ("=" power expressions and "{ ... }" script blocks).
    /// </summary>
    public class ExpressionEvaluationTests
    {
        /// <summary>
        /// Evaluates code on item 1 of the Tasks list: the item's values normalized by the ToRaw
        /// converters (as the actions' ExpressionValuesManagers do), fields described by FieldsInfoProvider.
        /// </summary>
        private static object Evaluate(string code)
        {
            // Every call creates its own site, so no test depends on another test's changes.
            using (var ctx = new ClientContext(TestSite.Create(TestSite.Tasks)))
            {
                var list = ctx.Web.Lists.GetByTitle("Tasks");
                var item = list.GetItemById(1);
                var fields = list.Fields;
                // One ExecuteQuery loads the list id, the item and the fields together.
                ctx.Load(list, l => l.Id);
                ctx.Load(item);
                ctx.Load(fields);
                ctx.ExecuteQuery();

                // Only Title, Status and Score get placeholders, so a placeholder naming any other
                // field has nothing to resolve to.
                var used = fields.Where(f => new[] { "Title", "Status", "Score" }.Contains(f.InternalName)).ToList();
                var retrievers = new ColumnDataRetriversProvider();
                // GetRetrivers has to run before GetFieldInfo below reads the retrievers' field
                // info.
                retrievers.GetRetrivers(ctx, used.Select(f => f.InternalName).ToList(), used.Select(f => f.TypeAsString).ToList(), list.Id);
                var values = new ListItemValuesProvider(item).GetFieldValues();
                var toRaw = new RawValueConvertersFactory(ConverterTypes.ToRaw);
                var dataSource = new ExpressionDataSource
                {
                    ItemId = item.Id, ListId = list.Id, WebUrl = ctx.Url,
                    FieldValues = used.ToDictionary(f => f.InternalName, f => (string)toRaw.GetFieldConverter(f.TypeAsString, f.InternalName, values[f.InternalName], null).Convert()),
                    AdditionalFieldInfo = used.ToDictionary(f => f.InternalName, f => retrievers.GetFieldInfo(f.InternalName)),
                    OriginalFieldValues = new Dictionary<string, string>(),
                    SharedData = new Dictionary<string, object>(), ItemRelatedData = new Dictionary<string, object>()
                };
                var provider = new NotificationsPlaceHoldersContextsProvider(
                    new FieldsPlaceHoldersFactory(used.ToDictionary(f => f.InternalName, FieldsInfoProvider.CreateFromSPField)),
                    ExpressionAcceleratorType.zenririxTriggeredActions);

                var expression = new Expression(new ExpressionModel(code), provider);
                // Preparation uses the client context and comes before evaluation, which gets only
                // the data source.
                expression.PrepareDataForEvaluation(ctx, dataSource);
                return expression.EvaluateExpression(dataSource).EvaluationResult;
            }
        }

        [Fact]
        public void PowerExpressionRunsOnTheItemValues()
        {
            // Item A's Score is 5: 5 * 2 gives 10, which is then joined to the text, giving "A
            // scored 10".
            Assert.Equal("A scored 10", Evaluate("={{Title}} + ' scored ' + {{Score}} * 2"));
        }

        [Fact]
        public void PlainTextGetsThePlaceholderValuesAndScriptBlocksRunAsAFunction()
        {
            Assert.Equal("Task A is Open", Evaluate("Task {{Title}} is {{Status}}"));
            // The script block runs as a function body; with Score 5, 5 > 3 returns 'high'.
            Assert.Equal("high", Evaluate("{ return {{Score}} > 3 ? 'high' : 'low'; }"));
        }

        [Fact]
        public void ABracketedFieldPropertyGivesThePropertyAsThePlainFormDoes()
        {
            // Status has a value, so its _IsEmpty property is false in both the bracketed and the
            // plain form.
            Assert.Equal(false, Evaluate("={{[[Status_IsEmpty]]}}"));
            Assert.Equal(false, Evaluate("={{Status_IsEmpty}}"));
        }

        [Fact]
        public void APlaceholderThatNamesNoFieldOfTheListFails()
        {
            // The exception message has to name the unknown placeholder.
            var error = Assert.Throws<NotSupportedException>(() => Evaluate("={{Missing}} + 1"));
            Assert.Contains("Missing", error.Message);
        }

        [Fact]
        public void AFunctionIsFoundByItsName()
        {
            // A name that carries arguments still resolves to its function context.
            Assert.IsType<zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions.FunctionMentionUserPlaceHolderContext>(
                PlaceHoldersContextsProvider.GetFunctionContextByName("Mention('anna@contoso.com')"));
            Assert.IsType<zenririx.SPNotifications.Common.Expressions.PlaceHolders.Functions.DateTimeFunctions.TimeConvert.FunctionLocalTimeToUTCContext>(
                PlaceHoldersContextsProvider.GetFunctionContextByName("LocalTimeToUTC"));
        }

        [Fact]
        public void ScheduledActionFilterGetsItsNestedExpressionsEvaluatedAndFiltersTheList()
        {
            using (var ctx = new ClientContext(TestSite.Create(TestSite.Tasks)))
            {
                // The nested {{=2 + 3}} inside the Value element evaluates to 5, so the filter
                // keeps items with Score of 5 or more; the ids passed are all empty.
                var caml = new CAMLFilterExpressionValuesManager(
                    "<View Scope='RecursiveAll'><Query><Where><Geq><FieldRef Name='Score'/><Value Type='Number'>{{=2 + 3}}</Value></Geq></Where></Query></View>",
                    Guid.Empty, ctx.Url, Guid.Empty, Guid.Empty).EvaluateCAMLFilter(ctx);
                Assert.True(caml.EvaluatedWithExpression);

                var items = ctx.Web.Lists.GetByTitle("Tasks").GetItems(new Microsoft.SharePoint.Client.CamlQuery { ViewXml = (string)caml.EvaluationResult });
                ctx.Load(items);
                ctx.ExecuteQuery();
                // Titles are sorted, so the check does not depend on the order the list returns
                // them in.
                Assert.Equal(new[] { "A", "B", "D" }, items.ToList().Select(i => (string)i["Title"]).OrderBy(t => t));
            }
        }
    }
}
