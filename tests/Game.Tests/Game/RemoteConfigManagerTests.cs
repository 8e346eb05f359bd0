/*
 * Checks that remote game data from a seeded server is applied, that refreshes are throttled, and
 * that a cached payload is used when the server is down. The seed changes one setting and carries
 * a special-enemy asset, so reading those two values shows which data took effect. Counting
 * OnRemoteConfigLoading events shows whether a LoadConfigs call actually started a request.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests.Game
{
    public class RemoteConfigManagerTests
    {
        // The remote game data differs from the bundled one in one setting; the special enemy bundle holds one text.
        const string Seed = @"{""resources"": [{""name"": ""GameData"", ""version"": ""1"",
            ""payload"": {""assets"": {""game_data"": {""results"": [{""name"": ""Settings"", ""pattern"": [[""Setting"", ""Value""], [""AD_BOOST_EXPIRATION_MIN"", 60]]}]}}}},
            {""name"": ""SpecialEnemy"", ""version"": ""1"", ""payload"": {""assets"": {""boss"": ""Big Bad""}}}]}";

        static RemoteConfigManager Configs { get { return TIRPCubedManager.Instance.RemoteConfigManager; } }

        [Fact]
        public void NoRefreshSoonAfterASuccessAndWithTheServerDownTheCachedPayloadIsUsed()
        {
            using (var h = new GameHarness(true, Seed))
            {
                // 60 is the seeded value, so the remote data replaced the bundled one.
                Assert.Equal(60, SettingsManager.Instance.AdBoostExpirationMinutes);
                Assert.Equal("Big Bad", Player.Find("PCubed").GetComponent<SpecialEnemyMessageHandler>().Assets["boss"]);

                int loading = 0;
                Configs.OnRemoteConfigLoading += () => loading++;
                // Right after a successful load a refresh is refused, so the LoadConfigs call
                // below must raise no loading event.
                Assert.False(Configs.CanRefreshConfigs);
                Configs.LoadConfigs();
                Assert.Equal(0, loading);

                // The server is stopped before the restart, so the seeded value can only come from
                // the payload cached by the first start.
                h.Server.Stop();
                h.Start();
                Assert.Equal(60, SettingsManager.Instance.AdBoostExpirationMinutes);
            }
        }

        [Fact]
        public void AfterAFailureTheNextRefreshWaitsTenSecondsAndOneRequestRunsAtATime()
        {
            using (var h = new GameHarness(false))
            {
                int loading = 0;
                Configs.OnRemoteConfigLoading += () => loading++;
                // Without a server the startup attempt has already failed, so this immediate call
                // is throttled.
                Configs.LoadConfigs();
                Assert.Equal(0, loading);

                Assert.True(Player.RunUntil(() => Configs.CanRefreshConfigs, 12));
                Assert.True(Time.realtimeSinceStartup > 10);
                // Two back-to-back calls raise the event once, because a second request is not
                // started while one is running.
                Configs.LoadConfigs();
                Configs.LoadConfigs();
                Assert.Equal(1, loading);
            }
        }
    }
}
