/*
 * Covers game startup. A first start against a seeded server signs in an anonymous user, applies
 * the remote setting and catalogue, and hides the loading screen. Without a server the bundled
 * data is used, with a 120-minute ad boost and 8 products, and nobody is logged in. The last test
 * builds the loader scene by hand and keeps the game controller inactive, showing that the loader
 * waits in WaitingForClickerManager until the controller appears.
 */
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using MelriLor.Store;
using UnityEngine;
using Xunit;

namespace Game.Tests.Game
{
    public class StartTests
    {
        // The remote game data differs from the bundled one in one setting; its catalogue has one product.
        const string Seed = @"{""resources"": [{""name"": ""GameData"", ""version"": ""1"",
            ""values"": {""catalogue"": ""{\""products\"": [{\""identifier\"": \""ggad_spin\"", \""category\"": \""Spin\""}]}""},
            ""payload"": {""assets"": {""game_data"": {""results"": [{""name"": ""Settings"", ""pattern"": [[""Setting"", ""Value""], [""AD_BOOST_EXPIRATION_MIN"", 60]]}]}}}}]}";

        [Fact]
        public void FirstStartSignsInUsesRemoteGameDataAndGetsReady()
        {
            using (var h = new GameHarness(true, Seed))
            {
                // A nonzero PCubed id means the anonymous sign-in has finished.
                Assert.True(Player.RunUntil(() => TIRPCubedManager.Instance.PCubedID != 0, 5));
                var user = CoreObjectManager.ServiceManager.GetService<UserService>().CurrentUser;
                Assert.True(user.IsAnonymous);
                Assert.Equal(60, SettingsManager.Instance.AdBoostExpirationMinutes);
                // The catalogue is awaited separately from the settings until it holds the seed's
                // single product.
                Assert.True(Player.RunUntil(() => StoreManager.Instance.Catalogue.Products.Count == 1, 5));
                Assert.False(Player.Find("GameLoader/LoadingScreen").activeSelf);

                // The next start logs the same user in from the stored credentials.
                long id = user.PCubedID;
                // The restart logs in from the stored credentials, so the same PCubed id comes
                // back.
                h.Start();
                Assert.True(Player.RunUntil(() => CoreObjectManager.ServiceManager.GetService<UserService>().CurrentUser != null, 5));
                Assert.Equal(id, CoreObjectManager.ServiceManager.GetService<UserService>().CurrentUser.PCubedID);
            }
        }

        [Fact]
        public void WithoutAServerTheGameGetsReadyOnTheBundledData()
        {
            using (var h = new GameHarness(false))
            {
                Assert.Equal(120, SettingsManager.Instance.AdBoostExpirationMinutes);
                Assert.Equal(8, StoreManager.Instance.Catalogue.Products.Count);
                Assert.Null(CoreObjectManager.ServiceManager.GetService<UserService>().CurrentUser);
            }
        }

        [Fact]
        public void TheLoaderWaitsForAGameControllerThatIsNotThereYet()
        {
            using (var h = new GameHarness(false))
            {
                // Clears the scene so the loader can be built from scratch against the harness's
                // data path.
                Player.Reset();
                Application.persistentDataPath = h.DataPath;
                GamePlayer.Scenes.BuildLoader("http://127.0.0.1:9");
                // The Game scene builder deactivates GameController right after building it, so
                // the loader reaches WaitingForClickerManager and must stay there.
                UnityEngine.SceneManagement.SceneManager.RegisterSceneBuilder("Game", () => { GamePlayer.Scenes.BuildGame(); Player.Find("GameController").SetActive(false); });
                Assert.True(Player.RunUntil(() => GameLoader.Instance != null && GameLoader.Instance.LoadPhase == GameLoader.GameLoadPhase.WaitingForClickerManager, 10));
                Player.RunFor(0.2f);
                // Reactivating the controller lets loading reach GameReady within 10 s.
                Player.Find("GameController").SetActive(true);
                Assert.True(Player.RunUntil(() => GameLoader.Instance.LoadPhase == GameLoader.GameLoadPhase.GameReady, 10));
            }
        }
    }
}
