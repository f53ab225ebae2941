/*
 * Checks the in-memory CAML model: a WhereFilter with an EqualFilter filters LocalListItem values
 * through IQueryable. The test also checks that a parsed view with no term values gives no term
 * ids.
 */
using System.Linq;
using Xunit;
using zenririx.SPApps.Common.CamlQuery.Common;
using zenririx.SPApps.Common.CamlQuery.Filters;

namespace zenririx.Tests.CamlQuery
{
    public class WhereFilterTests
    {
        /// <summary>
        /// The item carries a single Status value, the only field the filter reads.
        /// </summary>
        private static LocalListItem Item(int id, string status)
        {
            var item = new LocalListItem { Id = id };
            item.Values.Add(new LocalListItemValue { Field = "Status", Value = status });
            return item;
        }

        [Fact]
        public void EqFilterKeepsOnlyItemsWhoseFieldEqualsTheValue()
        {
            var where = new WhereFilter
            {
                FilterElement = new EqualFilter
                {
                    FieldRef = new FieldRef { Name = "Status" },
                    Value = new ExpectedValue { Type = "Text", Value = "Open" }
                }
            };
            var items = new[] { Item(1, "Open"), Item(2, "Closed"), Item(3, "open"), Item(4, "Open") };

            var ids = where.Filter(items.AsQueryable()).Select(i => i.Id).ToArray();

            // Item 3's "open" is excluded, so this comparison is case-sensitive and keeps only 1
            // and 4.
            Assert.Equal(new[] { 1, 4 }, ids);
        }

        [Fact]
        public void AQueryWithOneComparisonHasNoTermValuesToLookUp()
        {
            var view = zenririx.SPApps.Common.CamlQuery.CAML.View.GetFromCaml(
                "<View><Query><Where><Geq><FieldRef Name=\"Score\" /><Value Type=\"Number\">5</Value></Geq></Where></Query></View>");

            // The only comparison is on a Number field, so there is no term id to collect.
            Assert.Empty(view.GetTermIdGuids());
        }
    }
}
