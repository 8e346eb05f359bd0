/*
 * Tests the ad-boost wheel popup: the free spin and its light animations, the landed zone's
 * multiplier applied to earnings, how long the boost lasts across a restart, and the popup when
 * offline, under the drone boost and after the 4x upgrade. BuyARoom buys the Kitchen so that
 * CashPerSecond is positive and can serve as the base that multiplied earnings are compared with.
 * h.Start() restarts the game on the same data folder to check what persists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamePlayer;
using UnityEngine;
using Xunit;

namespace Game.Tests.Game
{
    public class WheelTests
    {
        static ClickerGameController Game { get { return GameHarness.Game; } }
        static AdBoostManager Boost { get { return AdBoostManager.Instance; } }
        static bool Shown(string path) { return Player.Find(path).activeInHierarchy; }

        static double BuyARoom()
        {
            Program.Run("send Sector/Kitchen OnPurchaseButtonClicked");
            Assert.True(Game.CashPerSecond > 0);
            return Game.CashPerSecond;
        }

        [Fact]
        public void AFreeSpinLandsOnAZoneWhoseMultiplierBoostsEarningsAndAVideoGivesTheNextSpin()
        {
            using (var h = new GameHarness(false))
            {
                double earnings = BuyARoom();
                Program.Run("send AdBoost OpenPopup");
                // The first opening offers a free Spin rather than WatchAd.
                Assert.True(Shown("AdBoost/Spin") && !Shown("AdBoost/WatchAd"));

                Program.Run("send AdBoost OnSpinClicked");
                var lights = Player.Find("AdBoost/Gauge/Lights").GetComponent<AdBoostLightController>().lights;
                Func<string> lit = () => string.Join(",", lights.Where(l => l.activeSelf).Select(l => l.name));
                Player.RunFor(1f);
                string chase = lit();
                // While the wheel spins, exactly four lights are lit, and within half a second a
                // different set is lit.
                Assert.Equal(4, chase.Split(',').Length);
                Assert.True(Player.RunUntil(() => lit() != chase, 0.5f), "the lights do not chase");
                // Input stays blocked while the spin runs.
                Assert.True(Shown("UI/InputBlocker") && !Shown("AdBoost/Spin"));

                // After 3.5 more seconds the gauge has settled on a zone.
                Player.RunFor(3.5f);
                int landed = Player.Find("AdBoost/Gauge").GetComponent<PressureGauge>().ChosenZone.Multiplier;
                Assert.Contains("Result: " + landed + "x", Program.Show("AdBoost/Gauge"));
                Assert.Equal(landed, Boost.CurrentMultiplier);
                // Earnings are exactly the earlier rate times the landed multiplier.
                Assert.Equal(earnings * landed, Game.CashPerSecond);
                Assert.True(Shown("UI/InputBlocker") && Shown("AdBoost/WatchAd") && !Shown("AdBoost/Spin"));
                // No light is lit once the wheel lands; after that Globe0 starts blinking.
                Assert.Equal("", lit());
                bool globe = Shown("AdBoost/Gauge/Lights/Globe0");
                Assert.True(Player.RunUntil(() => Shown("AdBoost/Gauge/Lights/Globe0") != globe, 0.5f), "the lights do not blink");
                // Input unblocks within 2.5 seconds, and WatchAd offers another spin for 1元.
                Assert.True(Player.RunUntil(() => !Shown("UI/InputBlocker"), 2.5f), "input stays blocked");
                Assert.Contains("Text: 1元可再转一次", Program.Show("AdBoost/WatchAd"));

                Program.Run("send AdBoost OnWatchAdClicked");
                Player.RunFor(0.2f);
                Assert.True(Shown("AdBoost/Spin"));

                // After a restart, the multiplier is still in place and the free spin stays used,
                // so the popup offers WatchAd.
                h.Start();
                Assert.Equal(landed, Boost.CurrentMultiplier);
                Program.Run("send AdBoost OpenPopup");
                Assert.True(Shown("AdBoost/WatchAd") && !Shown("AdBoost/Spin"));
            }
        }

        [Fact]
        public void TheBoostLastsTheSettingsMinutesAcrossAStartThenRunsOut()
        {
            using (var h = new GameHarness(false))
            {
                Boost.SetMultiplier(3);
                // The expiry is stored as UTC ticks; SetMultiplier puts it about 120 minutes
                // ahead.
                var expires = new DateTime((long)Boost.ToDictionary()["MultiplierExpires"], DateTimeKind.Utc);
                Assert.InRange((expires - DateTime.UtcNow).TotalMinutes, 119.9, 120);

                // Saved with three seconds of the boost left.
                Boost.FromDictionary(new Dictionary<string, object> { { "Multiplier", 3 }, { "MultiplierExpires", DateTime.UtcNow.AddSeconds(3).Ticks } });
                Game.SaveData();
                h.Start();
                int changes = 0;
                Boost.onMultiplierChanged += () => changes++;
                Assert.Equal(3, Boost.CurrentMultiplier);
                // Within 3.5 seconds the boost runs out once, bringing the multiplier to 1. A
                // further step raises no second change.
                Assert.True(Player.RunUntil(() => changes == 1, 3.5f), "the boost did not run out");
                Assert.Equal(1, Boost.CurrentMultiplier);
                Player.Step();
                Assert.Equal(1, changes);
            }
        }

        [Fact]
        public void OfflineTheDroneBoostThe4xWheelAndTheUpgradeButton()
        {
            using (new GameHarness(false))
            {
                double earnings = BuyARoom();
                // With the wheel already spun once, the popup offers WatchAd instead of a free
                // spin.
                Boost.FromDictionary(new Dictionary<string, object> { { "HasSpunWheelOnce", true } });
                Application.internetReachability = NetworkReachability.NotReachable;
                Program.Run("send AdBoost OpenPopup");
                Assert.Contains("NoVideo: No connection.", Program.Show("AdBoost"));
                // While offline, tapping WatchAd opens a dialog and gives no spin.
                Program.Run("send AdBoost OnWatchAdClicked");
                Player.RunFor(0.2f);
                Assert.True(PopupDialog.Instance.IsDialogShowing());
                Assert.False(Shown("AdBoost/Spin"));

                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                // The drone's extra multiplier of 2 doubles earnings and disables WatchAd.
                Program.Run("send AdBoostManager SetExtraMultiplier 2");
                Assert.Contains("NoVideo: The drone's boost is on.", Program.Show("AdBoost"));
                Assert.False(Player.Find("AdBoost/WatchAd").GetComponent<DCButton>().interactable);
                Assert.Equal(2 * earnings, Game.CashPerSecond);

                // Upgrade opens the boosts store and sets ForceGoToBoost.
                Program.Run("send AdBoost OnUpgradeClicked");
                Assert.True(Shown("BoostsStore") && Boost.ForceGoToBoost);
                // Once the 4x wheel is bought, the gauge lists the zones 2x, 3x and 4x, and the
                // Upgrade button is hidden.
                Game.HasBought4xWheel = true;
                Program.Run("send AdBoost OnCloseClicked");
                Player.RunFor(0.5f);
                Program.Run("send AdBoost OpenPopup");
                Assert.Contains("Zones: 2x 3x 4x", Program.Show("AdBoost/Gauge"));
                Assert.False(Shown("AdBoost/Upgrade"));
            }
        }
    }
}
