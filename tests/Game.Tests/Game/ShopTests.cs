/*
 * Tests the gold shop list: its items come from a table, and tapping one asks for confirmation
 * through PopupDialog. A yes charges gold and applies the item. Buy runs one frame first so each
 * item's purchaseable flag reflects the current balance, and passing null asserts only that no
 * dialog opens. Calling Game.SaveData before h.Start shows which effects persist across a restart.
 */
using System;
using GamePlayer;
using UnityEngine;
using Xunit;

namespace Game.Tests.Game
{
    public class ShopTests
    {
        static ClickerGameController Game { get { return GameHarness.Game; } }
        static bool DialogOpen { get { return Player.Find("PopupDialog/Screen").activeSelf; } }

        // Taps the item (a frame first, so its purchaseable flag follows the balance) and answers the dialog.
        static void Buy(string item, bool? yes = true)
        {
            Player.Step();
            Program.Run("send Shop/List/" + item + " OnPurchase");
            // With null the tap should open no dialog, and the caller checks that.
            if (yes != null)
            {
                Assert.True(DialogOpen);
                Program.Run(yes.Value ? "send PopupDialog OnClickYes" : "send PopupDialog OnClickNo");
            }
        }

        [Fact]
        public void ShopListFromTableConfirmsChargesGoldKeepsClonerAndOpensTheStore()
        {
            using (var h = new GameHarness(false))
            {
                GameHarness.Ready();
                Assert.Equal(4, ShopManager.Instance.listController.Items.Count);
                var wheel = Player.Find("Shop/List/Wheel4x").GetComponent<ShopObjectController>();
                Assert.Equal(250, wheel.Price);
                Assert.Equal(ClickerConstants.CashType.Gold, wheel.CashType);

                // With no gold, the 250-gold item opens no dialog.
                Buy("Wheel4x", null);
                Assert.False(DialogOpen);
                Game.AddGold(300);
                // Answering no leaves the 300 gold and the wheel flag untouched.
                Buy("Wheel4x", false);
                Assert.False(Game.HasBought4xWheel || DialogOpen);
                Assert.Equal(300, Game.CurrentGoldTotal);
                Buy("Wheel4x");
                Assert.True(Game.HasBought4xWheel);
                Buy("Multiplier3x");
                // 300 minus 250 for the wheel leaves 50, so the cloner took 10 and raised the
                // multiplier to 2.
                Assert.Equal(40, Game.CurrentGoldTotal);
                Assert.Equal(2, ShopManager.Instance.CoinClonerMultiplier);
                Game.SaveData();

                h.Start();
                GameHarness.Ready();
                Assert.Equal(2, ShopManager.Instance.CoinClonerMultiplier);
                // After the restart, both the multiplier and the cloner count read 2 and the gold
                // is still 40.
                Assert.Equal(2, ShopManager.Instance.NumCoinCloners);
                Assert.Equal(40, Game.CurrentGoldTotal);

                Program.Run("send /Shop OnGetMoreGold");
                Assert.StartsWith("> /IAPStore: active", Program.Show("/IAPStore"));
            }
        }

        [Fact]
        public void TimeWarpPaysSevenDaysAtTheRateAndInvestorClaimAddsOneAMillionWithoutAReset()
        {
            using (new GameHarness(false))
            {
                GameHarness.Ready();
                // Buying the Kitchen gives a positive cash rate for the warp to pay out on.
                Program.Run("send Sector/Kitchen OnPurchaseButtonClicked");
                Game.AddGold(150);
                Player.Step();
                double cash = Game.CurrentCashTotal, rate = Game.CashPerSecond;
                Assert.True(rate > 0);
                Buy("TimeWarp7");
                // 604800 is seven days in seconds; the payout may exceed the rate times that by at
                // most one second's earnings.
                Assert.InRange(Game.CurrentCashTotal - cash - rate * 604800, 0, rate);
                // The warp cost 100 of the 150 gold.
                Assert.Equal(50, Game.CurrentGoldTotal);
                cash = Game.CurrentCashTotal;

                Game.AddCash(2.5e6, true);
                // With 2.5e6 cash and one lifetime investor, one investor is pending on restart.
                InvestorManager.Instance.LifeTimeInvestorsEarned = 1;
                Assert.Equal(1, InvestorManager.Instance.InvestorsGainedOnRestart);
                Buy("InvestorClaim");
                Assert.Equal(2, InvestorManager.Instance.LifeTimeInvestorsEarned);
                Assert.Equal(0, InvestorManager.Instance.InvestorsGainedOnRestart);
                Assert.Equal(0, Game.CurrentGoldTotal);
                // The claim adds the pending investor to the lifetime count without a reset: cash
                // is kept, resets stay 0 and the Kitchen stays bought, and the last 50 gold was
                // its price.
                Assert.True(Game.CurrentCashTotal >= cash + 2.5e6 && Game.LifeTimeResets == 0);
                Assert.True(CurrencyGeneratorManager.Instance.GetGenerator(0, 0).IsPurchased);

                // With no investor pending, the claim opens no dialog.
                Buy("InvestorClaim", null);
                Assert.False(DialogOpen);
            }
        }
    }
}
