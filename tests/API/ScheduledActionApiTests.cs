/*
 * Runs the scheduled action endpoints end to end through a fresh ApiServer and checks two things:
 * the JSON answer, read as Result or Error.ErrorMessage, and the messages each call leaves on the
 * scheduled actions queue. Body builds one valid request, which single cases then change; Add, Get
 * and List wrap the routes. Queued drains the queue and keeps only the ids under test, so messages
 * left by other tests are ignored. Draining consumes the messages, so a test calls Queued after
 * each step whose messages it wants to see on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using zenririx.Common.Queue.QueueMessage;
using zenririx.SPNotifications.SAWebJob;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.SAWebJob.QueueMessages;
using zenririx.SPNotifications.SAWebJob.QueueMessages.QueueMessageHandlers;
using zenririx.Tests.CSOM;

namespace zenririx.Tests.API
{
    /// <summary>
    /// Part 013's ScheduledActionController through the API's routing: the configuration stored, read back and the
    /// messages it puts on the scheduled actions job's queue (part 003 reads "skybowssscheduledactionsqueue").
    /// </summary>
    [Collection("ScheduledActionsQueue")] // the tests that drain the scheduled actions queue take turns
    public class ScheduledActionApiTests : IDisposable
    {
        /// <summary>
        /// Queue the drains read; it has to be the name the API writes scheduled action messages
        /// to.
        /// </summary>
        private const string Queue = "skybowssscheduledactionsqueue";
        private const string Web = "http://127.0.0.1:8089/sites/scheduled";
        /// <summary>
        /// xUnit makes a new instance of the class for every test, so each test gets its own server
        /// and Dispose releases it afterwards.
        /// </summary>
        private readonly ApiServer api = new ApiServer();

        public void Dispose() => api.Dispose();

        /// <summary>
        /// A complete, valid add request that defaults to the Web site and gets a fresh TenantId on
        /// each call. ActionsData is a JSON string with one ADD_LIST_ITEM step titled "Log", which
        /// the tests parse back to prove the steps survive the round trip.
        /// </summary>
        private static JObject Body(Guid solutionId, string web = Web) => JObject.FromObject(new
        {
            Title = "Close open tasks", Description = "Every morning", TargetListUrl = "/sites/scheduled/Lists/Tasks", CronExpression = "0 15 10 * * ?",
            CronHumanText = "At 10:15", TimeZoneId = "Europe/Oslo", SolutionId = solutionId, TenantId = Guid.NewGuid(), WebUrl = web,
            ActionsData = "[{\"ActionType\":\"ADD_LIST_ITEM\",\"type\":\"Action\",\"Title\":\"Log\",\"ListUrl\":\"/sites/scheduled/Lists/Log\"," +
                "\"ListUrlType\":\"CURRENTSITE\",\"ContentTypeId\":\"0x01\",\"FieldsData\":{\"Title\":\"Closed {{Title}}\"}}]"
        });

        /// <summary>
        /// Passes the whole answer as the assertion's message, so a refused add shows its error;
        /// the new action's Guid is returned from Result.Id.
        /// </summary>
        private async Task<Guid> Add(Guid solutionId, string web = Web)
        {
            var answer = await api.PostAsync("api/scheduled-action/add", Body(solutionId, web));
            Assert.True(answer["Result"].HasValues, answer.ToString());
            return (Guid)answer["Result"]["Id"];
        }

        /// <summary>
        /// Indexing a missing Error token gives null and the second index then throws, so an
        /// unexpected success fails the calling test instead of comparing as null.
        /// </summary>
        private static string Error(JObject answer) => (string)answer["Error"]["ErrorMessage"];

        /// <summary>
        /// The web url is put into the query unescaped; solutionId and webUrl together scope the
        /// lookup.
        /// </summary>
        private Task<JObject> Get(Guid id, Guid solutionId, string web = Web) => api.GetAsync($"api/scheduled-action/get/{id}?solutionId={solutionId}&webUrl={web}");

        /// <summary>
        /// Result is cast to an array, so this expects the list route to answer an array even when
        /// it is empty.
        /// </summary>
        private async Task<JArray> List(Guid solutionId) => (JArray)(await api.GetAsync($"api/scheduled-action/get?solutionId={solutionId}&webUrl={Web}"))["Result"];

        // The messages waiting for these actions (a sequential message's parts in their order): action id and type.
        private static (Guid, ScheduledActionsActionType)[] Queued(params Guid[] ids) => ApiServer.Drain(Queue)
            .Select(m => (Guid.Parse(m.MessageData[MessageAttribues.ActionId].ToString()), Assert.IsType<ScheduledActionMessageHandler>(m.MessageHandler).ActionType))
            .Where(m => ids.Contains(m.Item1)).ToArray();

        [Fact]
        public async Task AnActionAddedThroughTheApiIsReadBackAndQueuedAndItsDeleteQueuesTheRemoval()
        {
            var solutionId = Guid.NewGuid();
            // Add has already asserted success, so from here on id names a stored action.
            var id = await Add(solutionId);

            var read = (await Get(id, solutionId))["Result"];
            // All four values are compared in one array, so a failure shows every field at once;
            // the last one reads the first step's Title out of the stored ActionsData JSON.
            Assert.Equal(new object[] { "Close open tasks", "0 15 10 * * ?", "Europe/Oslo", "Log" },
                new object[] { (string)read["Title"], (string)read["CronExpression"], (string)read["TimeZoneId"], (string)JArray.Parse((string)read["ActionsData"])[0]["Title"] });
            // This drain consumes the add message, so the Queued call after the delete sees only
            // the delete.
            Assert.Equal(new[] { (id, ScheduledActionsActionType.AddScheduledAction) }, Queued(id));

            // Delete answers a bare boolean in Result rather than the model.
            Assert.True((bool)(await api.PostAsync("api/scheduled-action/delete", new { SolutionId = solutionId, Id = id }))["Result"]);
            Assert.Equal(new[] { (id, ScheduledActionsActionType.DeleteScheduledAction) }, Queued(id));
            // soft-deleted: flagged for the job, gone from the site's list
            using (var unitOfWork = new UnitOfWork())
                Assert.True(unitOfWork.ScheduledActionsRepository.GetById(id).NeedToDelete);
            // The row still exists with NeedToDelete set, yet the site's list leaves it out.
            Assert.Empty(await List(solutionId));
        }

        [Fact]
        public async Task AnActionMissingARequiredFieldOrTooLongIsRefusedAndNotStored()
        {
            var solutionId = Guid.NewGuid();
            // Each case breaks one rule on an otherwise valid body. The lengths 151 and 257 are
            // one past the limits of 150 and 256 named in the expected messages.
            var cases = new (Action<JObject> Change, string Error)[]
            {
                (b => b.Remove("Title"), "Title field is required."),
                (b => b["Title"] = new string('t', 151), "Title max length is 150 symbols."),
                (b => b["Description"] = new string('d', 257), "Description max length is 256 symbols."),
                (b => b["TargetListUrl"] = "", "TargetListUrl field is required."),
                (b => b.Remove("CronExpression"), "CronExpression field is required.")
            };
            foreach (var (change, error) in cases)
            {
                // Change mutates the JObject, so every case starts from a new body.
                var body = Body(solutionId);
                change(body);
                Assert.Equal(error, Error(await api.PostAsync("api/scheduled-action/add", body)));
            }
            // None of the refused requests left a row behind.
            Assert.Empty(await List(solutionId));
        }

        [Fact]
        public async Task AnotherSolutionCannotReadDeleteOrDisableTheActionAndAnUnknownIdIsReported()
        {
            var solutionId = Guid.NewGuid();
            var id = await Add(solutionId);
            // Same action id with a new solution id, used as the body for delete and disable.
            var other = new { SolutionId = Guid.NewGuid(), Id = id };

            // Get refuses with its own wording, while delete and disable share "Cannot find", so
            // each route's check is pinned separately.
            Assert.Equal("Solution on the site does not contain this scheduled action.", Error(await Get(id, other.SolutionId)));
            Assert.Equal("Cannot find the scheduled action.", Error(await api.PostAsync("api/scheduled-action/delete", other)));
            Assert.Equal("Cannot find the scheduled action.", Error(await api.PostAsync("api/scheduled-action/disable", other)));
            // An unknown id inside the right solution gives a third message, "does not exist",
            // which tells a missing action apart from a foreign one.
            Assert.Equal("Scheduled action does not exist.",
                Error(await api.PostAsync("api/scheduled-action/delete", new { SolutionId = solutionId, Id = Guid.NewGuid() })));
            // only the add reached the job; the action is untouched
            Assert.Equal(new[] { (id, ScheduledActionsActionType.AddScheduledAction) }, Queued(id));
            // The action is still listed after the refused calls.
            Assert.Single(await List(solutionId));
        }

        [Fact]
        public async Task AnotherSolutionCannotRunOrSaveTheAction()
        {
            var id = await Add(Guid.NewGuid());
            // A full, valid body from another solution that carries the existing action's id.
            var foreign = Body(Guid.NewGuid());
            foreign["Id"] = id;

            Assert.Equal("Cannot find the scheduled action.", Error(await api.PostAsync("api/scheduled-action/run", foreign)));
            // The expected text is matched exactly, including the capital A that sets it apart
            // from other messages.
            Assert.Equal("Scheduled Action does not exist.", Error(await api.PostAsync("api/scheduled-action/save", foreign)));
            Assert.Equal(new[] { (id, ScheduledActionsActionType.AddScheduledAction) }, Queued(id));
        }

        [Fact]
        public async Task ASaveReplacesTheActionByANewOneAndQueuesTheOldOnesRemovalAheadOfTheNewOnesSetup()
        {
            var solutionId = Guid.NewGuid();
            var id = await Add(solutionId);
            // Discards the add message so the check below sees only what the save queued.
            Queued(id);
            var body = Body(solutionId);
            body["Id"] = id;
            body["Title"] = "Close open tasks daily";

            // The save answers a different id, so the new configuration is stored as a new action.
            var newId = (Guid)(await api.PostAsync("api/scheduled-action/save", body))["Result"]["Id"];
            Assert.NotEqual(id, newId);
            // Queued keeps the drained order, so this asserts the old action's delete comes before
            // the new one's add.
            Assert.Equal(new[] { (id, ScheduledActionsActionType.DeleteScheduledAction), (newId, ScheduledActionsActionType.AddScheduledAction) }, Queued(id, newId));
            // Only the new action is listed, with the changed title and the same steps.
            Assert.Equal(new[] { (newId, "Close open tasks daily", "Log") }, (await List(solutionId)).Select(a => ((Guid)a["Id"], (string)a["Title"], (string)JArray.Parse((string)a["ActionsData"])[0]["Title"])));
        }

        [Fact]
        public async Task ARunIsQueuedOnceAndRefusedWhileTheActionIsRunning()
        {
            var body = Body(Guid.NewGuid());
            // Add uses the body's own SolutionId, so the body sent to run carries both the action
            // id and its owning solution.
            body["Id"] = await Add((Guid)body["SolutionId"]);
            var id = (Guid)body["Id"];
            Queued(id);

            // The first run answers the id and marks the action as running; the second is refused,
            // and only one Run message is queued.
            Assert.Equal(id, (Guid)(await api.PostAsync("api/scheduled-action/run", body))["Result"]);
            Assert.Equal("Action is already running", Error(await api.PostAsync("api/scheduled-action/run", body)));
            Assert.Equal(new[] { (id, ScheduledActionsActionType.RunScheduledAction) }, Queued(id));
        }

        [Fact]
        public async Task ATestRunOfAnAppendActionAnswersTheColumnsNewValueAndLeavesTheItem()
        {
            // AppendSite gives a Tasks list whose item 1 already has values for the appended
            // columns; the list id is read through CSOM for the request.
            var site = Actions.MoreActionsTests.AppendSite();
            Guid listId;
            using (var ctx = new Microsoft.SharePoint.Client.ClientContext(site))
            {
                var list = ctx.Web.Lists.GetByTitle("Tasks");
                ctx.Load(list);
                ctx.ExecuteQuery();
                listId = list.Id;
            }
            // Posts through the raw client and returns the body text unparsed, so the asserts
            // compare the exact JSON the API writes.
            async Task<string> Run(string type, string field, string value) => await (await api.Client.PostAsync("api/actions/runtestaction", ApiServer.Json(new
            {
                TenantId = Guid.NewGuid(), WebUrl = site, ListId = listId, ListItemId = 1, ActionData = Newtonsoft.Json.JsonConvert.SerializeObject(
                    new { ActionType = type, type = "Action", Title = "Append", InternalName = "Append", FieldName = field, Value = value })
            }))).Content.ReadAsStringAsync();

            // Choice field: the existing "red" plus the new value, with {{Title}} evaluated from
            // item 1 as "A", giving ["red","blue A"].
            Assert.Equal("{\"Value\":[\"red\",\"blue A\"]}", await Run("AppendToChoiceFieldAction", "Tags", "blue {{Title}}"));
            // The multiline field's new value is the old text "first", a newline, then "second".
            Assert.Equal("{\"Value\":\"first\\nsecond\"}", await Run("AppendToMultilineFieldAction", "Notes", "second"));
            // A type that is not one of the append actions is refused by the test run.
            Assert.Contains("Wrong action type.", await Run("UPDATE_LIST_ITEM", "Notes", "second"));
            using (var ctx = new Microsoft.SharePoint.Client.ClientContext(site))
            {
                var item = ctx.Web.Lists.GetByTitle("Tasks").GetItemById(1);
                ctx.Load(item);
                ctx.ExecuteQuery();
                // Notes still reads "first", so a test run only answers the new value and writes
                // nothing to the item.
                Assert.Equal("first", item["Notes"]);
            }
        }

        [Fact]
        public async Task AReactivationTakesTheSitesTimeZoneAndQueuesTheSetupAgainButNotForAnotherSolution()
        {
            // the stand-in's web has the regional settings' default zone, "(UTC) Coordinated Universal Time"
            var site = TestSite.Create("{ 'Webs': [ { 'Title': 'Scheduled' } ] }");
            var solutionId = Guid.NewGuid();
            // The action is added against the new site, so the reactivation can read that site's
            // regional settings.
            var id = await Add(solutionId, site);
            Queued(id);

            // A foreign solution gets only the generic error and nothing is queued for it.
            Assert.Equal("Error during ReactivateScheduledAction.",
                Error(await api.PostAsync("api/scheduled-action/reactivate", new { SolutionId = Guid.NewGuid(), Id = id })));
            Assert.True((bool)(await api.PostAsync("api/scheduled-action/reactivate", new { SolutionId = solutionId, Id = id }))["Result"]);
            // Reactivation queues the same AddScheduledAction message that a new action gets.
            Assert.Equal(new[] { (id, ScheduledActionsActionType.AddScheduledAction) }, Queued(id));
            // The TimeZoneId stored at add, "Europe/Oslo", is replaced by the site's zone, which
            // the API stores as "UTC".
            Assert.Equal("UTC", (string)(await Get(id, solutionId, site))["Result"]["TimeZoneId"]);
        }
    }
}
