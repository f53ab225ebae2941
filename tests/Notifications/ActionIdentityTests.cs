/*
 * Pins the two identity formats ActionIdentityProvider builds, each checked by a round trip
 * through its parser.
 */
using System;
using Xunit;
using zenririx.SPNotifications.Common.Providers;

namespace zenririx.Tests.Notifications
{
    /// <summary>
    /// 007's ActionIdentityProvider: the ids the jobs lock a list by and the hash a triggered-action
    /// run of a list is known by.
    /// </summary>
    public class ActionIdentityTests
    {
        [Fact]
        public void LockIdParsesBackOnlyWhenItHoldsATenantAndAUrl()
        {
            var tenant = Guid.NewGuid();
            // The URL holds a '#' of its own, so the round trip proves the parse keeps it whole
            // rather than cutting at it.
            Assert.True(ActionIdentityProvider.TryParseLockId(ActionIdentityProvider.GenerateLockId(tenant, "/sites/a/Lists/T#1"), out var parsedTenant, out var url));
            Assert.Equal(tenant + "|/sites/a/Lists/T#1", parsedTenant + "|" + url);
            // Each fails for a missing part: no tenant before the '#', nothing after it, or a
            // tenant that is no Guid.
            Assert.False(ActionIdentityProvider.TryParseLockId("#/sites/a", out _, out _));
            Assert.False(ActionIdentityProvider.TryParseLockId(tenant + "#", out _, out _));
            Assert.False(ActionIdentityProvider.TryParseLockId("tenant#/sites/a", out _, out _));
        }

        [Fact]
        public void RunHashIsTheSameForOneWebWrittenTwoWaysAndGivesItsListBack()
        {
            var listId = Guid.NewGuid();
            var hash = ActionIdentityProvider.GenerateHashForRunTA(listId, "http://127.0.0.1/sites/A/");
            // Different case and a trailing slash on one web give one hash, while another web
            // gives another.
            Assert.Equal(hash, ActionIdentityProvider.GenerateHashForRunTA(listId, "http://127.0.0.1/sites/a"));
            Assert.NotEqual(hash, ActionIdentityProvider.GenerateHashForRunTA(listId, "http://127.0.0.1/sites/b"));
            Assert.Equal(listId, ActionIdentityProvider.ParseListIdFromActionHashRunTA(hash));
            // A plain list id is not a run hash and throws instead of parsing.
            Assert.Throws<FormatException>(() => ActionIdentityProvider.ParseListIdFromActionHashRunTA(listId.ToString()));
        }
    }
}
