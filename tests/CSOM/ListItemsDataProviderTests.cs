/*
 * Checks how ListItemsDataProvider.GetListItems turns CAML into a query on the Tasks list of
 * TestSite.Tasks. Each call builds a fresh site, so writes from one test never reach another.
 * Items 4 and 5 sit in the Sub folder, so the expected ids show which queries reach into folders
 * and which stay in the root. The last argument switches on normalizing, and the tests check that
 * normalizing keeps Scope, Where, OrderBy and row limit.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.CSOM.DataProviders;

namespace zenririx.Tests.CSOM
{
    public class ListItemsDataProviderTests
    {
        /// <summary>
        /// The optional fields list goes to the provider's constructor. The three nulls after
        /// viewXml stay unset here; the third argument is the one the row-limit test sets to 2.
        /// </summary>
        private static int[] Load(string viewXml, bool normalize, List<string> fields = null)
        {
            using (var ctx = new ClientContext(TestSite.Create(TestSite.Tasks)))
            {
                var provider = new ListItemsDataProvider(ctx, fields);
                var items = provider.GetListItems(new ListDataProvider(ctx).GetByTitle("Tasks"), viewXml, null, null, null, normalize);
                // The ids are read only after ExecuteQuery has sent the queued request.
                ctx.ExecuteQuery();
                return items.Select(i => i.Id).ToArray();
            }
        }

        [Fact]
        public void BareFragmentIsWrappedInEqAndReadsOnlyTheListRootFolder()
        {
            // Item 1 is the only match. Its stored 'Open' matches the lower-case 'open', and items
            // 4 and 5 are Open too but lie in Sub, outside the root folder the bare fragment
            // reads.
            Assert.Equal(new[] { 1 }, Load("<FieldRef Name='Status' /><Value Type='Text'>open</Value>", false, new List<string> { "Title" }));
        }

        [Fact]
        public void NormalizedViewKeepsScopeWhereAndOrderBy()
        {
            var caml = "<View Scope='RecursiveAll'><Query><Where><Or><Eq><FieldRef Name='Status' /><Value Type='Text'>Closed</Value></Eq>"
                + "<Geq><FieldRef Name='Score' /><Value Type='Number'>5</Value></Geq></Or></Where>"
                + "<OrderBy><FieldRef Name='Score' Ascending='FALSE' /></OrderBy></Query></View>";

            // Or(Status = Closed, Score >= 5) matches 2 (Score 9), 5 (Score 7) and 1 (Score 5).
            // Item 4 fails with Score 1, and the folder item 3 has neither value. Descending Score
            // orders them 2, 5, 1.
            Assert.Equal(new[] { 2, 5, 1 }, Load(caml, true));
        }

        [Fact]
        public void RowLimitStaysInANormalizedView()
        {
            var caml = "<View Scope='RecursiveAll'><Query><Where><Or><Eq><FieldRef Name='Status' /><Value Type='Text'>Closed</Value></Eq>"
                + "<Geq><FieldRef Name='Score' /><Value Type='Number'>5</Value></Geq></Or></Where>"
                + "<OrderBy><FieldRef Name='Score' Ascending='FALSE' /></OrderBy></Query></View>";

            using (var ctx = new ClientContext(TestSite.Create(TestSite.Tasks)))
            {
                // With normalizing on, the row limit 2 still cuts the ordered result 2, 5, 1 down
                // to its first two.
                var items = new ListItemsDataProvider(ctx).GetListItems(new ListDataProvider(ctx).GetByTitle("Tasks"), caml, 2, null, null, true);
                ctx.ExecuteQuery();
                Assert.Equal(new[] { 2, 5 }, items.Select(i => i.Id).ToArray());
            }
        }

        [Fact]
        public void InAndLookupIdSelectItemsAcrossFolders()
        {
            var caml = "<View Scope='Recursive'><Query><Where><Or><In><FieldRef Name='ID' /><Values><Value Type='Counter'>4</Value><Value Type='Counter'>9</Value></Values></In>"
                + "<Eq><FieldRef Name='City' LookupId='TRUE' /><Value Type='Lookup'>1</Value></Eq></Or></Where></Query></View>";

            // The In matches ID 4, inside Sub, which Scope='Recursive' reaches; ID 9 does not
            // exist. LookupId='TRUE' compares City's lookup id, so the value 1 matches item 1.
            Assert.Equal(new[] { 1, 4 }, Load(caml, false));
        }
    }
}
