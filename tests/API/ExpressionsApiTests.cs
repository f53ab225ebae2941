using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using zenririx.Tests.CSOM;

namespace zenririx.Tests.API
{
    /// <summary>
    /// The expression editor's routes on a site of the SharePoint stand-in: the test evaluation over the items of a list,
    /// and the placeholders offered for the list.
    /// </summary>
    public class ExpressionsApiTests
    {
        private const string OrdersId = "3d1f0a52-6a3e-4c1b-9a57-0f2b8e6c4d21";

        private const string Shop = @"{ 'Webs': [ { 'Title': 'Shop', 'Lists': [
    { 'Title': 'Customers', 'Id': '5a8e1d20-2b1c-4c11-9e21-0f2b8e6c4d22',
      'Items': [ { 'Id': 1, 'Values': { 'Title': 'Acme' } }, { 'Id': 2, 'Values': { 'Title': 'Globex' } } ] },
    { 'Title': 'Orders', 'Id': '" + OrdersId + @"', 'Url': 'Lists/Orders', 'Fields': [
        { 'InternalName': 'Status', 'Type': 'Text' }, { 'InternalName': 'Amount', 'Type': 'Number' }, { 'InternalName': 'Due', 'Type': 'DateTime' },
        { 'InternalName': 'Customer', 'Type': 'Lookup', 'LookupList': '5a8e1d20-2b1c-4c11-9e21-0f2b8e6c4d22' } ],
      'Items': [
        { 'Id': 1, 'Values': { 'Title': 'A-100', 'Status': 'Open', 'Amount': 12.5, 'Due': '2024-05-01T00:00:00Z', 'Customer': { 'LookupId': 1, 'LookupValue': 'Acme' } } },
        { 'Id': 2, 'Values': { 'Title': 'B-200', 'Status': 'Shipped', 'Amount': 40, 'Due': '2024-06-15T12:30:00Z', 'Customer': { 'LookupId': 2, 'LookupValue': 'Globex' } } } ] } ] } ] }";

        [Fact]
        public async Task EvaluateGivesTheTextNumberDateAndLookupValuesOfEachItem()
        {
            var webUrl = TestSite.Create(Shop);
            const string code = "={{[[Title]]}} + ' ' + {{[[Status]]}} + ' ' + {{[[Amount]]}} * 2 + ' ' + {{[[Due]]}}.toISOString() + ' ' + {{[[Customer]]}}";
            using (var api = new ApiServer())
            {
                Task<HttpResponseMessage> Evaluate(int itemId) => api.Client.PostAsync("api/expressions/evaluate", ApiServer.Json(new
                {
                    TenantId = Guid.NewGuid(), WebUrl = webUrl, ListId = OrdersId, ListItemId = itemId, Expression = code
                }));

                Assert.Equal("\"A-100 Open 25 2024-05-01T00:00:00.000Z Acme\"", await (await Evaluate(1)).Content.ReadAsStringAsync());
                Assert.Equal("\"B-200 Shipped 80 2024-06-15T12:30:00.000Z Globex\"", await (await Evaluate(2)).Content.ReadAsStringAsync());
                var unknown = await Evaluate(99);
                Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
                Assert.Contains("Error occurred on evaluating expression. Sequence contains no elements", await unknown.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task BothPlaceholderRoutesListThePlaceholdersOfTheList()
        {
            var body = new { TenantId = Guid.NewGuid(), WebUrl = TestSite.Create(Shop), ListId = OrdersId };
            using (var api = new ApiServer())
            {
                async Task<string[]> Literals(string route)
                {
                    var response = await api.Client.PostAsync(route, ApiServer.Json(body));
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    return JArray.Parse(await response.Content.ReadAsStringAsync()).SelectTokens("..Literal").Select(t => (string)t).ToArray();
                }

                var all = await Literals("api/expressions/placeholders");
                Assert.Contains("[[@Item.Id]]", all);
                Assert.Contains(all, literal => literal.StartsWith("[[@Functions.GenerateHMAC("));

                var fields = await Literals("api/expressions/fieldsplaceholders");
                Assert.Contains("[[Title]]", fields);
                Assert.Contains("[[Customer]]", fields);
                Assert.Contains("LOOKUP(TABLES[\"Customer_Value\"]);", fields);
            }
        }
    }
}
