/*
 * Tests the welcome-back popup shown when the game returns or starts after time away, and the
 * Settings popup with its About buttons. Return writes the controller's private last-save time and
 * rate by reflection, then sends OnApplicationPause false, so the controller computes offline
 * earnings for that many seconds at that rate. Log runs player commands in order, lets 0.3 seconds
 * of frames pass and returns what was logged meanwhile. The About constant is a command prefix
 * that is completed with a handler name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using GamePlayer;
using MelriLor.Core;
using MelriLor.Core.Storage;
using UnityEngine;
using Xunit;

namespace Game.Tests.Game
{
    public class WelcomeAboutTests
    {
        static ClickerGameController Game { get { return GameHarness.Game; } }

        static bool Active(string path) { return Player.Find(path).activeInHierarchy; }

        static string Log(params string[] lines)
        {
            return PurchaseTests.LogOf(() => { Array.ForEach(lines, Program.Run); Player.RunFor(0.3f); });
        }

        // The app comes back: the controller's last save moved this far back, earning at this rate.
        static void Return(double seconds, double perSecond)
        {
            // The private fields are looked up by name, so renaming them in ClickerGameController
            // breaks Return.
            Action<string, object> set = (field, value) => typeof(ClickerGameController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Game, value);
            set("m_lastSaveTime", DateTime.UtcNow.AddSeconds(-seconds));
            set("m_lastSaveCashPerSecond", perSecond);
            // Resuming from pause is what makes the controller measure the time since its last
            // save.
            Log("send GameController OnApplicationPause false");
        }

        /// <summary>
        /// For example, About + "SupportClicked" gives "send Settings/About OnSupportClicked".
        /// </summary>
        const string About = "send Settings/About On";

        [Fact]
        public void StartTenMinutesAfterTheSaveShowsAndAddsTheEarningsAndDoubleUpAddsThemAgain()
        {
            using (var h = new GameHarness(false))
            {
                // The save holds 5 cash per second with the last save ten minutes ago, in ticks.
                // It is flushed before Start so that the restarted game loads it.
                KeyValueStorage.SetValue(ClickerGameController.SaveKey, "{\"CashPerSecond\":5,\"LastSave\":" + DateTime.UtcNow.AddMinutes(-10).Ticks + "}");
                KeyValueStorage.Flush();
                h.Start();
                Player.RunFor(0.3f);
                double earned = Game.CurrentCashTotal;
                // 600 s × 5 = 3000. The upper bound of 3025 allows up to 5 more seconds of
                // earnings.
                Assert.InRange(earned, 3000, 3025);
                Assert.Matches(@"^> WelcomeBack: active \| Time: You were offline for 10 minutes( \d+ seconds?)? and earned \| Amount: 3\.0\dK \| Continue: Continue \| Text: Double up$", Program.Show("WelcomeBack"));

                // Double up loads a reward video, and its reward adds the earnings again. The next
                // video is then about 3 hours away.
                Assert.Contains("Android: loadRewardVideoAd(1)", Log("send WelcomeBack OnDoubleUpClicked", "wait 0.5"));
                Assert.Equal(2 * earned, Game.CurrentCashTotal, 6);
                Assert.InRange((Game.WelcomeBackVideoNextAvailable - DateTime.Now).TotalHours, 2.99, 3);
                // After doubling, the popup shows the doubled amount with the "math was wrong"
                // text and no Double up button.
                Assert.Equal("> WelcomeBack: active | Time: Oops! Looks like my math was wrong. You actually earned | Amount: " +
                    ClickerHelpers.PrettyPrintDouble(2 * earned, 2, false) + " | Continue: Continue", Program.Show("WelcomeBack"));
                // WelcomeBackShown is set only once the popup is closed.
                Assert.False(TutorialManager.Instance.WelcomeBackShown);
                Log("send WelcomeBack ClosePopup");
                Assert.False(Active("WelcomeBack") || TutorialManager.Instance.WelcomeBack);
                Assert.True(TutorialManager.Instance.WelcomeBackShown);

                // A video skipped before its end: the popup opens again, and greets at the next return.
                Game.WelcomeBackVideoNextAvailable = DateTime.Now;
                Return(600, 1);
                // Video callbacks go to an object that does not exist, so no reward arrives. The
                // failure is then sent to AdvertisingManager directly.
                AndroidJavaObject.CallbackObjectName = "Nobody";
                Log("send WelcomeBack OnDoubleUpClicked", "wait 0.5");
                AndroidJavaObject.CallbackObjectName = "AdvertisingManager";
                Log("send AdvertisingManager OnShowAdFail 1");
                // After the failed video, the popup stays open, and the next return shows it
                // again.
                Assert.True(Active("WelcomeBack"));
                Log("send WelcomeBack ClosePopup");
                Return(600, 1);
                Assert.True(Active("WelcomeBack"));
            }
        }

        [Fact]
        public void AReturnGreetsAfterThreeMinutesAndTenCashWithoutAdOrTutorialAndNoDoubleInTheCooldown()
        {
            using (new GameHarness(false))
            {
                double cash = Game.CurrentCashTotal;
                // 170 s × 100 = 17000 cash is added even though 170 s is under three minutes. The
                // range allows for a second more.
                Return(170, 100);
                Assert.InRange(Game.CurrentCashTotal - cash, 17000, 17100);
                // 600 s × 0.01 = 6 cash, which is below ten, so there is no greeting.
                Return(600, 0.01);
                Assert.False(Active("WelcomeBack"));
                // A return right after an ad shows no greeting and clears ShowedAd.
                AdBoostManager.Instance.ShowedAd = true;
                Return(600, 1);
                Assert.False(Active("WelcomeBack") || AdBoostManager.Instance.ShowedAd);
                // A tutorial state with an empty Unlocked list also suppresses the greeting.
                TutorialManager.Instance.FromDictionary(new Dictionary<string, object> { { "Unlocked", new List<object>() } });
                Return(600, 1);
                Assert.False(Active("WelcomeBack"));

                TutorialManager.Instance.OnNewProfile();
                // While the video cooldown still has an hour left, the greeting shows without its
                // DoubleUp button.
                Game.WelcomeBackVideoNextAvailable = DateTime.Now.AddHours(1);
                // 185 s is past three minutes and at rate 1 earns 185 cash, so the greeting shows.
                Return(185, 1);
                Assert.True(Active("WelcomeBack"));
                Assert.False(Active("WelcomeBack/DoubleUp"));
            }
        }

        [Fact]
        public void AboutShowsTheFiguresEachFrameAndItsButtonsOpenPagesAskSignInCloseAndReset()
        {
            using (new GameHarness(true))
            {
                Game.AddCash(1500, true);
                InvestorManager.Instance.LifeTimeInvestorsEarned = 2500;
                Log("send Settings OpenPopup");
                // Session and lifetime earnings are formatted differently (1.5K and 1.50K), and
                // 2500 investors print as 3K.
                Assert.Equal("> Settings: active | SessionEarnings: 1.5K | LifetimeEarnings: 1.50K | TotalInvestors: 3K | TotalResets: 1 | " +
                    "Support: Support | GooglePlay: GooglePlay | SavedGames: SavedGames | Reset: Reset | Close: Close", Program.Show("Settings"));
                Game.AddCash(1000, true);
                // One frame is enough for the popup to show the new session total, so it refreshes
                // every frame.
                Player.Step();
                Assert.Contains("SessionEarnings: 2.5K", Program.Show("Settings"));

                // The support link carries the PCubed id, so the test waits up to 10 seconds for
                // one.
                Assert.True(Player.RunUntil(() => TIRPCubedManager.Instance.PCubedID != 0, 10), "no PCubed id");
                long id = TIRPCubedManager.Instance.PCubedID;
                string log = Log(About + "SupportClicked", About + "MoreGamesClicked",
                    About + "GooglePlayClicked", About + "GooglePlaySavedGamesClicked");
                Assert.Contains("Application.OpenURL: " + Links.CustomerSupport() + "&currentid=" + id + "\n", log);
                Assert.Contains("WebView: " + Links.MoreGames(), log);
                // The GooglePlay and saved-games buttons each ask to sign in, in that order, and
                // leave no input blocker on.
                Assert.Matches("Sign in: Could not sign in to Google Play Games.\n(.|\n)*Sign in: Sign in to Google Play Games to use saved games.\n", log);
                Assert.False(Active("UI/InputBlocker"));
                // While offline, Support and More games open nothing and each shows a message, and
                // Close hides Settings.
                Application.internetReachability = NetworkReachability.NotReachable;
                log = Log(About + "SupportClicked", About + "MoreGamesClicked", About + "CloseClicked");
                Assert.DoesNotMatch("OpenURL|WebView", log);
                Assert.Equal(2, Regex.Matches(log, "Message: ").Count);
                Assert.False(Active("Settings"));

                Log(About + "ResetClicked");
                // Reset reloads the game. The test waits up to 20 seconds for GameReady, after
                // which cash is back to 20.
                Assert.True(Player.RunUntil(() => GameLoader.Instance != null && GameLoader.Instance.LoadPhase == GameLoader.GameLoadPhase.GameReady, 20));
                Assert.Equal(20, Game.CurrentCashTotal);
            }
        }
    }
}
