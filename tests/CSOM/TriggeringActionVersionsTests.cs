/*
 * Stores three snapshots of one scheduled triggering action and checks that a version is added
 * only when the configuration changes. It then lists the versions and loads the oldest one back.
 * Store, GetVersions and Load all key the action by solution id, kind, action id and target list
 * url, so these must match across the calls.
 */
using System;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.PartnerPortal.Shared.Entities.TriggeringActions;
using zenririx.PartnerPortal.Shared.Managers;

namespace zenririx.Tests.CSOM
{
    public class TriggeringActionVersionsTests
    {
        [Fact]
        public void OnlyChangedConfigurationsAddVersionsThatCanBeReadBack()
        {
            var solution = Guid.NewGuid();
            // The snapshots differ only in Cron, so any change Store detects has to come from the
            // configuration.
            TriggeringActionSnapshot Snapshot(string cron) => TriggeringActionSnapshot.Deserialize(
                "{'Id':'A1','SolutionId':'" + solution + "','Type':'Scheduled','Configuration':{'TargetListUrl':'Lists/Tasks','Cron':'" + cron + "'}}");

            using (var ctx = new ClientContext(TestSite.Create(TestSite.Tasks)))
            {
                // The first store creates version 1.0, and the identical second one adds nothing.
                // The changed third one adds 2.0, credited this time by email rather than by user
                // id 7.
                var added = new[]
                {
                    TriggeringActionVersionsManager.Store(ctx, Snapshot("0 1 * * *"), null, 7, null).VersionAdded,
                    TriggeringActionVersionsManager.Store(ctx, Snapshot("0 1 * * *"), null, 7, null).VersionAdded,
                    TriggeringActionVersionsManager.Store(ctx, Snapshot("0 2 * * *"), null, null, "anna@contoso.com").VersionAdded,
                };
                // Versions come newest first: index 0 is 2.0 and index 1 is 1.0.
                var versions = TriggeringActionVersionsManager.GetVersions(ctx, solution, TriggeringActionKind.Scheduled, "A1", "Lists/Tasks");
                var first = TriggeringActionVersionsManager.Load(ctx, solution, TriggeringActionKind.Scheduled, "A1", "Lists/Tasks", versions[1].VersionId);

                Assert.Equal(new[] { true, false, true }, added);
                Assert.Equal(new[] { "2.0", "1.0" }, new[] { versions[0].VersionLabel, versions[1].VersionLabel });
                // ModifiedBy is the title of the principal whose email was given to the third
                // Store.
                Assert.Equal("Anna", versions[0].ModifiedBy);
                // Loading version 1.0 by its VersionId gives back the Cron of the first snapshot.
                Assert.Equal("0 1 * * *", (string)first.Configuration.Settings["Cron"]);
            }
        }
    }
}
