/*
 * Runs the raw-value converters and the Number column retriever against the Tasks site. Converters
 * read a stored value in ToRaw mode or build a form value in Set mode. A converter or retriever
 * that needs server data queues loads in PrepareData, so the caller must run ExecuteQuery before
 * calling Convert or GetColumnInfo. The Set test writes with one context and reads with a new one,
 * so its asserts see what the server stored.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.CSOM.Normalizers;

namespace zenririx.Tests.CSOM
{
    public class NormalizerTests
    {
        /// <summary>
        /// GetFieldConverter takes the field type, the field name and the item's current value.
        /// PrepareData returns true only when it queued something, so the extra round trip is
        /// skipped when it returns false.
        /// </summary>
        private static string ToRaw(ClientContext ctx, ListItem item, string type, string field)
        {
            var converter = new RawValueConvertersFactory(ConverterTypes.ToRaw).GetFieldConverter(type, field, item[field], null);
            if (converter.PrepareData(ctx))
            {
                ctx.ExecuteQuery();
            }
            return (string)converter.Convert();
        }

        [Fact]
        public void ToRawConvertersReadStoredValues()
        {
            using (var ctx = new ClientContext(TestSite.Create(TestSite.Tasks)))
            {
                var item = ctx.Web.Lists.GetByTitle("Tasks").GetItemById(1);
                ctx.Load(item);
                ctx.ExecuteQuery();

                // A lookup's raw form is "id;#value": City of item 1 points at item 1 of Cities,
                // titled Oslo.
                Assert.Equal("1;#Oslo", ToRaw(ctx, item, "Lookup", "City"));
                Assert.Equal("5", ToRaw(ctx, item, "Number", "Score"));
                // The Due value stored at UTC midnight comes back as month/day/year followed by
                // 00:00:00.
                Assert.Equal("05/01/2024 00:00:00", ToRaw(ctx, item, "DateTime", "Due"));
                // The user converter gives JSON, and the Email of principal 7, whom Owner points
                // to, must appear in it.
                Assert.Contains("\"Email\":\"anna@contoso.com\"", ToRaw(ctx, item, "User", "Owner"));
            }
        }

        [Fact]
        public void ANumberColumnWithPercentageOffIsNotAPercentage()
        {
            using (var ctx = new ClientContext(TestSite.Create(TestSite.Tasks)))
            {
                var list = ctx.Web.Lists.GetByTitle("Tasks");
                // The added Number field sets Percentage='FALSE', which the retriever must report
                // as IsPercentage false.
                list.Fields.AddFieldAsXml("<Field Type='Number' DisplayName='Ratio' Name='Ratio' Percentage='FALSE' />", true, AddFieldOptions.DefaultValue);
                ctx.Load(list, l => l.Id);
                ctx.ExecuteQuery();

                // The retriever finds the column by list id and internal name, so the list's Id is
                // loaded first.
                var retriever = new NumberColumnDataRetriever(new RetrieveDataInfo { ListId = list.Id, FieldName = "Ratio" });
                retriever.PrepareData(ctx);
                ctx.ExecuteQuery();
                Assert.Contains("\"IsPercentage\":false", retriever.GetColumnInfo());
            }
        }

        [Fact]
        public void SetConvertersWriteValuesThatANewContextReads()
        {
            var url = TestSite.Create(TestSite.Tasks);
            using (var ctx = new ClientContext(url))
            {
                // Set-mode converters take the context and turn raw strings into values that
                // ValidateUpdateListItem accepts.
                var factory = new RawValueConvertersFactory(ConverterTypes.Set, ctx);
                var item = ctx.Web.Lists.GetByTitle("Tasks").GetItemById(2);
                item.ValidateUpdateListItem(new List<ListItemFormUpdateValue>
                {
                    new ListItemFormUpdateValue { FieldName = "City", FieldValue = (string)factory.GetFieldConverter("Lookup", "City", "2;#Bergen", null).Convert() },
                    new ListItemFormUpdateValue { FieldName = "Score", FieldValue = (string)factory.GetFieldConverter("Number", "Score", "8", null).Convert() },
                }, false, string.Empty);
                ctx.ExecuteQuery();
            }

            using (var ctx = new ClientContext(url))
            {
                var item = ctx.Web.Lists.GetByTitle("Tasks").GetItemById(2);
                ctx.Load(item);
                ctx.ExecuteQuery();

                var city = (FieldLookupValue)item["City"];
                // Score reads back as the double 8.0. Tasks has versioning on, so the one update
                // raises item 2's label to "2.0".
                Assert.Equal(new object[] { 2, "Bergen", 8.0, "2.0" }, new object[] { city.LookupId, city.LookupValue, item["Score"], item["_UIVersionString"] });
            }
        }
    }
}
