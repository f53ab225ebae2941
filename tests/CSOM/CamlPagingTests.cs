/*
 * Pages through the Tasks list with a query for Open items ordered by Score: each GetListItems
 * call gets the ListItemCollectionPosition the previous page returned, and the loop ends when a
 * page comes back with none. The first call passes a null position, which starts at the beginning.
 * The expected pages show that the batched configuration reaches items in the Sub folder and
 * splits the result after two items.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.CamlQuery.Configurations;
using zenririx.SPApps.Common.CamlQuery.Models;

namespace zenririx.Tests.CSOM
{
    public class CamlPagingTests
    {
        /// <summary>
        /// Gives the test a concrete type to build a BaseActionCamlConfiguration from a model; it
        /// adds nothing of its own.
        /// </summary>
        private sealed class Configuration : BaseActionCamlConfiguration
        {
            public Configuration(CamlConfigurationModel model) : base(model) { }
        }

        [Fact]
        public void BatchedConfigurationPagesThroughMatchingItemsOfAllFolders()
        {
            var configuration = new Configuration(new CamlConfigurationModel
            {
                Caml = "<View><Query><Where><Eq><FieldRef Name='Status' /><Value Type='Choice'>Open</Value></Eq></Where>"
                    + "<OrderBy><FieldRef Name='Score' /></OrderBy></Query></View>",
            });
            var pages = new List<int[]>();
            using (var ctx = new ClientContext(TestSite.Create(TestSite.Tasks)))
            {
                var provider = new ListItemsDataProvider(ctx);
                var listId = new ListDataProvider(ctx).GetByTitle("Tasks").EnsureProperty(l => l.Id);
                ListItemCollectionPosition position = null;
                // A do-while makes the first request run with a null position; a while loop would
                // never start.
                do
                {
                    var items = provider.GetListItems(listId, configuration.GetXml(), position);
                    pages.Add(items.Select(i => i.Id).ToArray());
                    position = items.ListItemCollectionPosition;
                }
                while (position != null);
            }

            // Batch loading must be on for this configuration, or the paging above would not have
            // been used.
            Assert.True(configuration.UseBatchLoading);
            // In TestSite.Tasks, Open items are 1 (Score 5), 4 (Score 1) and 5 (Score 7); item 2
            // is Closed and item 3 is the Sub folder. Ascending Score gives 4, 1, 5, which splits
            // into pages [4, 1] and [5].
            Assert.Equal(new[] { new[] { 4, 1 }, new[] { 5 } }, pages);
        }
    }
}
