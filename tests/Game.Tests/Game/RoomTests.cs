/*
 * Drives the Kitchen room through its UI handlers, covering buying it, buying more units,
 * levelling, incidents, resets and a generator supplied late. The tests check cash, label text,
 * animator state and animator triggers. Helpers find the room and its labels by scene path and
 * call its button handlers through SendMessage, the way taps would. StartWithCash writes a save
 * profile and restarts so a test can begin with plenty of cash. Interstitials reuses the log
 * capture from PurchaseTests to count ad loads.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MelriLor.Core;
using MelriLor.Core.Storage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Game
{
    public class RoomTests
    {
        static ClickerGameController Game { get { return GameHarness.Game; } }

        static Room Kitchen { get { return Player.Find("Sector/Kitchen").GetComponent<Room>(); } }

        static string Text(params string[] names)
        {
            // Joins the text of each named label under the room's UI with single spaces, so
            // several labels can be compared in one string.
            return string.Join(" ", Array.ConvertAll(names, n => Player.Find("Sector/Kitchen/UI/" + n).GetComponent<Text>().text));
        }

        /// <summary>
        /// Counts as bought only when the Locked panel is hidden and the Purchased panel is shown.
        /// </summary>
        static bool Bought { get { return !Player.Find("Sector/Kitchen/UI/Locked").activeSelf && Player.Find("Sector/Kitchen/UI/Purchased").activeSelf; } }

        static void Tap(string method, int times = 1) { for (int i = 0; i < times; i++) Kitchen.SendMessage(method); }

        // A profile saved with this much cash, loaded by the next start.
        internal static void StartWithCash(GameHarness h, double cash)
        {
            // The profile is flushed before the restart so the next start loads this cash.
            KeyValueStorage.SetValue(ClickerGameController.SaveKey, "{\"Cash\":" + cash + "}");
            KeyValueStorage.Flush();
            h.Start();
        }

        static int Interstitials(Action run)
        {
            return Regex.Matches(PurchaseTests.LogOf(run), "Android: loadInterstitialAd").Count;
        }

        [Fact]
        public void TapsBuyTheRoomWhichEarnsAndTheNextStartKeepsIt()
        {
            using (var h = new GameHarness(false))
            {
                Assert.False(Bought);
                Assert.Equal("inactive Canteen 10", Kitchen.Animator3D.CurrentState + " " + Text("Name", "Cost"));

                double cash = Game.CurrentCashTotal;
                Tap("OnPurchaseButtonClicked");
                // Buying takes the listed 10; the comparison allows for double rounding to 6
                // decimal places.
                Assert.Equal(cash - 10, Game.CurrentCashTotal, 6);
                Assert.True(Bought);
                // Once bought, the room outputs 1 per second and the next unit costs 11.5.
                Assert.Equal("active Level 1 1/s 11.5 Unlocked!", Kitchen.Animator3D.CurrentState + " " + Text("Purchased/Level", "Purchased/Output", "Cost", "PurchaseEffect"));

                // With less than 11.5 cash the extra unit is refused and Count stays 1; after the
                // room has earned enough, the same tap succeeds.
                Tap("OnPurchaseMoreButtonClicked");
                Assert.Equal(1, Kitchen.Controller.Count);
                Assert.True(Player.RunUntil(() => Game.CurrentCashTotal >= 11.5, 4), "the room earned nothing");
                cash = Game.CurrentCashTotal;
                Tap("OnPurchaseMoreButtonClicked");
                Assert.Equal(cash - 11.5, Game.CurrentCashTotal, 6);
                // Experience reads 2/10 after the purchase plus one extra unit, and the effect
                // label shows +1.
                Assert.Equal("2/10 +1", Text("Purchased/Experience", "PurchaseEffect"));

                // Saved explicitly before the restart so the room and its experience come back
                // from storage.
                Game.SaveData();
                h.Start();
                Assert.True(Bought);
                Assert.Equal("2/10", Text("Purchased/Experience"));
            }
        }

        [Fact]
        public void LevelsSetTheRarityIdleEveryTwentiethTapLoadsAnAdAndAResetRedrawsTheRoomUnbought()
        {
            using (var h = new GameHarness(false))
            {
                StartWithCash(h, 1e6);
                var ui = Kitchen.AnimatorUI;
                Assert.Equal(new[] { "NoIdle" }, ui.Triggers);
                Tap("OnPurchaseButtonClicked");
                // Resets the static tap counter so the counts start from zero: 19 taps load no ad,
                // and the 20th, within the next five, loads one.
                Room.updateClickCount = 0;
                Assert.Equal(0, Interstitials(() => Tap("OnPurchaseMoreButtonClicked", 19)));
                Assert.Equal(1, Interstitials(() => Tap("OnPurchaseMoreButtonClicked", 5)));
                // The 1e6 cash pays for all 24 extra units, which reach Level 3; the UI trigger
                // list then holds the pip, rarity and gold-idle triggers in that order.
                Assert.Equal("Level 3", Text("Purchased/Level"));
                Assert.Equal(new[] { "UpgradePip", "UpgradeRarity", "GoldIdle" }, ui.Triggers);

                // Resetting generator data redraws the room as unbought with its starting cost of
                // 10.
                CurrencyGeneratorManager.Instance.ResetData();
                Assert.False(Bought);
                Assert.Equal("10", Text("Cost"));
            }
        }

        [Fact]
        public void AnIncidentStopsTheRoomAnimationOnlyIfItsResourceSaysSoUntilItEnds()
        {
            using (new GameHarness(false))
            {
                // A Leak incident leaves the animator at speed 1 while Pests stops it, so the
                // incident's resource decides whether animation halts; ending it restores speed 1.
                Kitchen.SendMessage("StartIncident", "Leak");
                Assert.Equal(1f, Kitchen.Animator3D.speed);
                Kitchen.RoomIncident.EndIncident();
                Kitchen.SendMessage("StartIncident", "Pests");
                Assert.Equal(0f, Kitchen.Animator3D.speed);
                Kitchen.RoomIncident.EndIncident();
                Assert.Equal(1f, Kitchen.Animator3D.speed);
            }
        }

        [Fact]
        public void ARoomWaitsForAGeneratorThatTheManagerGetsLater()
        {
            using (new GameHarness(false))
            {
                // In sector 1 no generator exists yet, so after a few frames the room's Controller
                // is still null.
                Sector.Instance.SetSectorIndex(1);
                Player.RunFor(0.1f);
                Assert.Null(Kitchen.Controller);
                // A sector-1 Kitchen generator and its level table are supplied afterwards; the
                // next frames let the waiting room bind to it and show its name and cost.
                CurrencyGeneratorManager.Instance.Setup(
                    (List<object>)Json.Deserialize("[{\"Sector\":1,\"Topic\":\"Kitchen\",\"Name\":\"Galley\",\"Cost\":50,\"CostGrowth\":1.2,\"Output\":3}]"),
                    (List<object>)Json.Deserialize("[{\"Level\":1,\"Purchases\":1,\"Rarity\":\"Common\",\"OutputMultiplier\":1}]"));
                Player.RunFor(0.1f);
                Assert.Equal("Galley 50", Text("Name", "Cost"));
            }
        }
    }
}
