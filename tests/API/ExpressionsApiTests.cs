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
        /// <summary>
        /// Id of the Orders list; the evaluate and placeholder bodies name the list by it, so it
        /// must match the Id in Shop.
        /// </summary>
        private const string OrdersId = "3d1f0a52-6a3e-4c1b-9a57-0f2b8e6c4d21";

        /// <summary>
        /// Orders' Customer lookup points at the Customers list by that list's Id, and each item's
        /// LookupValue repeats the customer's Title, which is what the lookup placeholder is
        /// expected to give.
        /// </summary>
        private const string Shop = @"{ 'Webs': [ { 'Title': 'Shop', 'Lists': [
    { 'Title': 'Customers', 'Id': '5a8e1d20-2b1c-4c11-9e21-0f2b8e6c4d22',
      'Items': [ { 'Id': 1, 'Values': { 'Title': 'Acme' } }, { 'Id': 2, 'Values': { 'Title': 'Globex' } } ] },
    { 'Title': 'Orders', 'Id': '" + OrdersId + @"', 'Url': 'Lists/Orders', 'Fields': [
        { 'InternalName': 'Status', 'Type': 'Text' }, { 'InternalName': 'Amount', 'Type': 'Number' }, { 'InternalName': 'Due', 'Type': 'DateTime' },
        { 'InternalName': 'Customer', 'Type': 'Lookup', 'LookupList': '5a8e1d20-2b1c-4c11-9e21-0f2b8e6c4d22' } ],
      'Items': [
        { 'Id': 1, 'Values': { 'Title': 'A-100', 'Status': 'Open', 'Amount': 12.5, 'Due': '2024-05-01T00:00:00Z', 'Customer': { 'LookupId': 1, 'LookupValue': 'Acme' } } },
        { 'Id': 2, 'Values': { 'Title': 'B-200', 'Status': 'Shipped', 'Amount': 40, 'Due': '2024-06-15T12:30:00Z', 'Customer': { 'LookupId': 2, 'LookupValue': 'Globex' } } } ] } ] } ] }";

        /// <summary>
        /// One expression covers a text, a number, a date and a lookup field, evaluated for both
        /// items and for an item that does not exist.
        /// </summary>
        [Fact]
        public async Task EvaluateGivesTheTextNumberDateAndLookupValuesOfEachItem()
        {
            // The site is new for each test, so tests do not share list data.
            var webUrl = TestSite.Create(Shop);
            // After the leading '=' the placeholders act as typed values: Amount multiplies as a
            // number and Due answers toISOString as a date.
            const string code = "={{[[Title]]}} + ' ' + {{[[Status]]}} + ' ' + {{[[Amount]]}} * 2 + ' ' + {{[[Due]]}}.toISOString() + ' ' + {{[[Customer]]}}";
            using (var api = new ApiServer())
            {
                // Each call sends a fresh TenantId; nothing in this test depends on a stored
                // tenant setting.
                Task<HttpResponseMessage> Evaluate(int itemId) => api.Client.PostAsync("api/expressions/evaluate", ApiServer.Json(new
                {
                    TenantId = Guid.NewGuid(), WebUrl = webUrl, ListId = OrdersId, ListItemId = itemId, Expression = code
                }));

                // The route returns the result as a JSON string, hence the quotes. Item 1: 12.5 *
                // 2 = 25, and the date gains milliseconds, .000Z.
                Assert.Equal("\"A-100 Open 25 2024-05-01T00:00:00.000Z Acme\"", await (await Evaluate(1)).Content.ReadAsStringAsync());
                // Item 2: 40 * 2 = 80, and 12:30 keeps its minutes in the ISO form.
                Assert.Equal("\"B-200 Shipped 80 2024-06-15T12:30:00.000Z Globex\"", await (await Evaluate(2)).Content.ReadAsStringAsync());
                // No item 99 exists, so the item lookup finds nothing and the route answers 400
                // with the error text.
                var unknown = await Evaluate(99);
                Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
                Assert.Contains("Error occurred on evaluating expression. Sequence contains no elements", await unknown.Content.ReadAsStringAsync());
            }
        }

        /// <summary>
        /// Both placeholder routes are read; the full route returns a tree of groups, and the
        /// fields route lists the list's own fields.
        /// </summary>
        [Fact]
        public async Task BothPlaceholderRoutesListThePlaceholdersOfTheList()
        {
            var body = new { TenantId = Guid.NewGuid(), WebUrl = TestSite.Create(Shop), ListId = OrdersId };
            using (var api = new ApiServer())
            {
                // Gathers every Literal at any depth of the returned array (the ".." path descends
                // recursively), so nesting does not matter.
                async Task<string[]> Literals(string route)
                {
                    var response = await api.Client.PostAsync(route, ApiServer.Json(body));
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    return JArray.Parse(await response.Content.ReadAsStringAsync()).SelectTokens("..Literal").Select(t => (string)t).ToArray();
                }

                var all = await Literals("api/expressions/placeholders");
                Assert.Contains("[[@Item.Id]]", all);
                // Posts again to keep the raw tree, since the group structure is checked and not
                // only the literals.
                var roots = JArray.Parse(await (await api.Client.PostAsync("api/expressions/placeholders", ApiServer.Json(body))).Content.ReadAsStringAsync());
                var contextObjects = Assert.Single(roots, root => (string)root["DisplayName"] == "Context Objects");
                // The Context Objects group must hold exactly these six children, compared in
                // sorted order so the route's order is free.
                Assert.Equal(new[] { "Functions", "Item", "List", "Site", "Solution", "Web" }, contextObjects["PlaceHolders"].Select(p => (string)p["DisplayName"]).OrderBy(n => n));
                // No two top-level groups may share a display name.
                Assert.Equal(roots.Count, roots.Select(root => (string)root["DisplayName"]).Distinct().Count());
                Assert.Contains(all, literal => literal.StartsWith("[[@Functions.GenerateHMAC("));

                var fields = await Literals("api/expressions/fieldsplaceholders");
                Assert.Contains("[[Title]]", fields);
                Assert.Contains("[[Customer]]", fields);
                // The lookup field Customer also yields a LOOKUP snippet built on its name plus
                // _Value.
                Assert.Contains("LOOKUP(TABLES[\"Customer_Value\"]);", fields);
            }
        }

        /// <summary>
        /// Id of G3 Shop's Orders list; EvaluateG3 and the OrderLines lookup both refer to it.
        /// </summary>
        private const string G3OrdersId = "7c2e0b61-1d4f-4a8e-9b3a-5e6f7a8b9c01";

        private const string G3Shop = @"{ 'Webs': [ { 'Title': 'G3 Shop', 'TimeZoneBias': -120, 'Lists': [
    { 'Title': 'Orders', 'Id': '" + G3OrdersId + @"', 'Url': 'Lists/Orders', 'Fields': [
        { 'InternalName': 'Price', 'Type': 'Number' }, { 'InternalName': 'Quantity', 'Type': 'Number' }, { 'InternalName': 'Due', 'Type': 'DateTime' },
        { 'InternalName': 'Status', 'Type': 'Text' } ],
      'Items': [
        { 'Id': 1, 'Values': { 'Title': 'Order one', 'Price': 12.5, 'Quantity': 4, 'Due': '2026-12-24T00:00:00Z', 'Status': 'Open' } },
        { 'Id': 2, 'Values': { 'Title': 'Order two', 'Price': 3, 'Quantity': 1, 'Due': '2027-01-31T22:30:00Z', 'Status': 'Closed' } } ] },
    { 'Title': 'OrderLines', 'Url': 'Lists/OrderLines', 'Fields': [ { 'InternalName': 'Order', 'Type': 'Lookup', 'LookupList': '" + G3OrdersId + @"' },
        { 'InternalName': 'Rush', 'Type': 'Boolean' } ],
      'Items': [
        { 'Id': 1, 'Values': { 'Title': 'Bolt', 'Order': { 'LookupId': 1, 'LookupValue': 'Order one' } } },
        { 'Id': 2, 'Values': { 'Title': 'Nut', 'Order': { 'LookupId': 1, 'LookupValue': 'Order one' }, 'Rush': true } },
        { 'Id': 3, 'Values': { 'Title': 'Pin', 'Order': { 'LookupId': 2, 'LookupValue': 'Order two' }, 'Rush': false } },
        { 'Id': 4, 'Values': { 'Title': 'Washer', 'Order': { 'LookupId': 1, 'LookupValue': 'Order one' } } } ] },
    { 'Title': 'Documents', 'BaseTemplate': 101, 'Url': 'Shared Documents',
      'Items': [ { 'Id': 1, 'Values': { 'FileLeafRef': 'note.txt' }, 'Content': 'VG90YWwge3tbW1ByaWNlXV19fQ==' } ] } ] } ] }";

        /// <summary>Evaluates the code through the route on an item of G3 Shop's Orders; the answer's text.</summary>
        private static async Task<string> EvaluateG3(ApiServer api, Guid tenant, string webUrl, int itemId, string code) =>
            await (await api.Client.PostAsync("api/expressions/evaluate", ApiServer.Json(new
            {
                TenantId = tenant, WebUrl = webUrl, ListId = G3OrdersId, ListItemId = itemId, Expression = code
            }))).Content.ReadAsStringAsync();

        /// <summary>
        /// Calls each function once per item, with field placeholders and constants as arguments,
        /// and checks two error messages.
        /// </summary>
        [Fact]
        public async Task EachFunctionGivesItsValueWithAFieldOrAConstantAsArgument()
        {
            var webUrl = TestSite.Create(G3Shop);
            // One tenant for every call, because the key that SetApiKey stores must be found by
            // later GetApiKey and GenerateHMAC calls.
            var tenant = Guid.NewGuid();
            // CAML that selects the order lines whose Order lookup id equals the current item's
            // id; the inner placeholder is filled before the query runs.
            const string lines = @"'<View><Query><Where><Eq><FieldRef Name=""Order"" LookupId=""TRUE""/><Value Type=""Lookup"">{{[[@Item.Id]]}}</Value></Eq></Where></Query></View>'";
            // The file path is server-relative, built from the web URL's path. The same file is
            // read once evaluated (true) and once as raw text (false).
            var code = "{{[[@Functions.UTCToLocalTime({{[[Due]]}})]]}}|{{[[@Functions.LocalTimeToUTC({{[[Due]]}})]]}}|" +
                "{{[[@Functions.EvaluateExpression('={{[[Price]]}} * {{[[Quantity]]}}')]]}}|" +
                "{{[[@Functions.GetFileContent('" + new Uri(webUrl).AbsolutePath + "/Shared Documents/note.txt', true)]]}}|" +
                "{{[[@Functions.GetFileContent('" + new Uri(webUrl).AbsolutePath + "/Shared Documents/note.txt', false)]]}}|" +
                "{{[[@Functions.GetApiKey('g3sign')]]}}|{{[[@Functions.GenerateHMAC({{[[Title]]}}, 'g3sign', 'SHA256')]]}}|" +
                "{{[[@Functions.GetValuesForQuery('Lists/OrderLines', " + lines + ", 'Title')]]}}|" +
                "{{[[@Functions.GetFirstValueForQuery('Lists/OrderLines', " + lines + ", 'Title')]]}}|{{[[@Functions.Mention('anna@contoso.com')]]}}";
            // Expected HMAC-SHA256 of a title under the same secret, as lowercase hex, for
            // comparison with GenerateHMAC's output.
            string Hmac(string text) => string.Concat(new System.Security.Cryptography.HMACSHA256(System.Text.Encoding.UTF8.GetBytes("g3-shop-secret"))
                .ComputeHash(System.Text.Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            using (var api = new ApiServer())
            {
                // Stores the key under the name g3sign for this tenant; the function answers True.
                Assert.Equal("\"True\"", await EvaluateG3(api, tenant, webUrl, 1, "{{[[@Functions.SetApiKey('g3sign', 'g3-shop-secret')]]}}"));
                Assert.Equal("\"12/24/2026 02:00:00|12/23/2026 22:00:00|50|Total 12.5|Total {{[[Price]]}}|●●●●●●●●●●ecret|" + Hmac("Order one") + "|Bolt;Nut;Washer|Bolt|anna@contoso.com\"",
                    await EvaluateG3(api, tenant, webUrl, 1, code));
                // Item 2: 22:30 UTC on 31 January crosses into 1 February at 00:30 local. 3 * 1 =
                // 3, and only Pin belongs to order 2.
                Assert.Equal("\"02/01/2027 00:30:00|01/31/2027 20:30:00|3|Total 3|Total {{[[Price]]}}|●●●●●●●●●●ecret|" + Hmac("Order two") + "|Pin|Pin|anna@contoso.com\"",
                    await EvaluateG3(api, tenant, webUrl, 2, code));
                // QueryList returns the items themselves, so script can take length; the answer is
                // a JSON number here, not a quoted string.
                Assert.Equal("3.0", await EvaluateG3(api, tenant, webUrl, 1, "={{[[@Functions.QueryList('Lists/OrderLines', " + lines + ")]]}}.length"));

                // Errors come back in the body text, so only containment is checked.
                Assert.Contains("Hmac type SHA999 is not supported", await EvaluateG3(api, tenant, webUrl, 1, "{{[[@Functions.GenerateHMAC({{[[Title]]}}, 'g3sign', 'SHA999')]]}}"));
                Assert.Contains("Placeholder @ctx.[[@Functions.NoSuch('x')]] is in inncorrect context", await EvaluateG3(api, tenant, webUrl, 1, "{{[[@Functions.NoSuch('x')]]}}"));
            }
        }

        /// <summary>
        /// A Boolean field compared with the words Yes or no in a CAML query matches items by
        /// value, whatever the case of the word.
        /// </summary>
        [Fact]
        public async Task AQueryForYesOrNoGivesTheItemsWithThatValue()
        {
            var webUrl = TestSite.Create(G3Shop);
            string Rush(string answer) => "{{[[@Functions.GetValuesForQuery('Lists/OrderLines', '<View><Query><Where><Eq><FieldRef Name=\"Rush\"/><Value Type=\"LOOKUP\">" + answer + "</Value></Eq></Where></Query></View>', 'Title')]]}}";
            using (var api = new ApiServer())
            {
                // Only Nut has Rush true.
                Assert.Equal("\"Nut\"", await EvaluateG3(api, Guid.NewGuid(), webUrl, 1, Rush("Yes")));
                // Pin is the only line whose Rush is false; Bolt and Washer have no Rush value and
                // do not match.
                Assert.Equal("\"Pin\"", await EvaluateG3(api, Guid.NewGuid(), webUrl, 1, Rush("no")));
            }
        }

        /// <summary>
        /// A file evaluated through GetFileContent may itself call GetFileContent on another file,
        /// and the inner call is evaluated as well.
        /// </summary>
        [Fact]
        public async Task AnEvaluatedFileMayTakeInAnotherEvaluatedFile()
        {
            var webUrl = TestSite.Create(G3Shop);
            var docs = new Uri(webUrl).AbsolutePath + "/Shared Documents";
            using (var ctx = new Microsoft.SharePoint.Client.ClientContext(webUrl))
            {
                // Adds page.txt to the library through the client object model, so the site now
                // holds a file that refers to note.txt.
                ctx.Web.GetFolderByServerRelativeUrl(docs).Files.Add(new Microsoft.SharePoint.Client.FileCreationInformation
                {
                    Url = "page.txt", Content = System.Text.Encoding.UTF8.GetBytes("Page {{[[@Functions.GetFileContent('" + docs + "/note.txt', true)]]}}")
                });
                ctx.ExecuteQuery();
            }
            using (var api = new ApiServer())
            {
                // Runs on the thread pool so the 30-second race below can end the test if the
                // nested evaluation hangs.
                var page = Task.Run(() => EvaluateG3(api, Guid.NewGuid(), webUrl, 1, "{{[[@Functions.GetFileContent('" + docs + "/page.txt', true)]]}}"));
                Assert.Same(page, await Task.WhenAny(page, Task.Delay(TimeSpan.FromSeconds(30))));
                // The outer text Page is joined with the inner file's evaluated result for item 1.
                Assert.Equal("\"Page Total 12.5\"", await page);
            }
        }

        /// <summary>
        /// A Loop over the related OrderLines evaluates its template once per line, and the link
        /// placeholder renders an anchor tag.
        /// </summary>
        [Fact]
        public async Task LoopRepeatsOverTheRelatedItemsAndLinkGivesItsAnchor()
        {
            var webUrl = TestSite.Create(G3Shop);
            // The loop returns an array of results; the script keeps each EvaluationResult and
            // joins them with '|'.
            const string loop = "={{[[@Loop('OrderLines', <Loop>('{{[[Title]]}} {{[[@Loop.CurrentIndex]]}}/{{[[@Loop.Count]]}} of {{[[@Loop.Parent.Title]]}}')</Loop>, '', '', '', '')]]}}" +
                ".map(function (line) { return line.EvaluationResult; }).join('|')";
            const string link = "{{[[link (http://example.com/orders/{{[[@Item.Id]]}}, {{[[Title]]}}, _blank)]]}}";
            using (var api = new ApiServer())
            {
                // Item 1 has three related lines: CurrentIndex counts from 0 to 2, Count is 3, and
                // Parent is the order.
                Assert.Equal("\"Bolt 0/3 of Order one|Nut 1/3 of Order one|Washer 2/3 of Order one\"", await EvaluateG3(api, Guid.NewGuid(), webUrl, 1, loop));
                Assert.Equal("\"Pin 0/1 of Order two\"", await EvaluateG3(api, Guid.NewGuid(), webUrl, 2, loop));
                // The anchor's quotes arrive escaped inside the JSON string answer; @Item.Id
                // becomes 2 in the href.
                Assert.Equal("\"<a href=\\\"http://example.com/orders/2\\\" target=\\\"_blank\\\">Order two</a>\"", await EvaluateG3(api, Guid.NewGuid(), webUrl, 2, link));
                Assert.Contains("may only be used inside a Loop", await EvaluateG3(api, Guid.NewGuid(), webUrl, 1, "{{[[@Loop.CurrentIndex]]}}"));
            }
        }

        /// <summary>
        /// The first string after the loop template is a CAML query that narrows the related items
        /// before the loop runs.
        /// </summary>
        [Fact]
        public async Task ALoopsCamlQueryNarrowsTheRelatedItems()
        {
            var webUrl = TestSite.Create(G3Shop);
            const string loop = "={{[[@Loop('OrderLines', <Loop>('{{[[Title]]}}')</Loop>, " +
                "'<View><Query><Where><Neq><FieldRef Name=\"Title\"/><Value Type=\"Text\">Nut</Value></Neq></Where></Query></View>', '', '', '')]]}}" +
                ".map(function (line) { return line.EvaluationResult; }).join('|')";
            using (var api = new ApiServer())
            {
                // Of item 1's lines Bolt, Nut and Washer, the Neq on Title leaves Bolt and Washer.
                Assert.Equal("\"Bolt|Washer\"", await EvaluateG3(api, Guid.NewGuid(), webUrl, 1, loop));
            }
        }

        [Fact]
        public async Task ListSiteWebAndGroupPlaceholdersGiveTheSitesValues()
        {
            var webUrl = TestSite.Create(G3Shop);
            using (var api = new ApiServer())
            {
                // The expected default groups are the web title followed by Owners or Visitors,
                // and the language is 1033.
                Assert.Equal("\"Orders|" + new Uri(webUrl).AbsolutePath + "/Lists/Orders|" + webUrl + "|G3 Shop|1033|G3 Shop Owners|G3 Shop Visitors\"",
                    await EvaluateG3(api, Guid.NewGuid(), webUrl, 1, "{{[[@List.Title]]}}|{{[[@List.ServerRelativeUrl]]}}|{{[[@Site.Url]]}}|{{[[@Web.Title]]}}|" +
                    "{{[[@Web.Language]]}}|{{[[@Site.DefaultGroups.Owners]]}}|{{[[@Site.DefaultGroups.Visitors]]}}"));
            }
        }
    }
}
