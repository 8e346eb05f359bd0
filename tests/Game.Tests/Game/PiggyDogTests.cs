using System;
using GamePlayer;
using MelriLor.Store;
using UnityEngine;
using Xunit;

namespace Game.Tests.Game
{
    public class PiggyDogTests
    {
        static ClickerUIController UI { get { return GameHarness.Game._clickerUIController; } }
        static PiggybankSlideout SlideOut { get { return Player.Find("PiggybankSlideout").GetComponent<PiggybankSlideout>(); } }
        static PiggybankSlideoutAnimation Slide { get { return SlideOut.SlideoutAnimation; } }

        // What the game printed while this ran, and a few frames after.
        static string Log(Action run)
        {
            return PurchaseTests.LogOf(() => { run(); Player.RunFor(0.3f); });
        }

        static string Run(params string[] lines) { return Log(() => Array.ForEach(lines, Program.Run)); }

        // Three resets turn the bank on; the slide-out, shown again, reads the loaded bank.
        static void BankOn()
        {
            Run("send GameController set_LifeTimeResets 3");
        }

        [Fact]
        public void DogPopupPricePaysUnpaidOfflineWithoutNetOrProduct()
        {
            using (new GameHarness(false))
            {
                UI.BlockInput();
                string log = Run("send DogCompanionPopup OpenModalPopup", "send DogCompanionPopup Buy");
                Assert.StartsWith("> DogCompanionPopup/Screen: active | Price: 15元", Program.Show("DogCompanionPopup/Screen"));
                Assert.Contains("OnPayFail=5", log);
                Application.internetReachability = NetworkReachability.NotReachable;
                Assert.Contains("You are offline", Run("send DogCompanionPopup Buy", "send DogCompanionPopup Close"));
                Assert.False(Player.Find("DogCompanionPopup/Screen").activeSelf || UI.InputBlocked);

                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                StoreManager.Instance.Catalogue.Products.RemoveAll(p => p.Identifier == DogCompanionManager.DogCompanionProductID);
                DogCompanionManager.Instance.OnPurchased();
                log = Run("send DogCompanionPopup OpenModalPopup", "send DogCompanionPopup Buy");
                Assert.Contains("You are offline", log);
                Assert.False(DogCompanionPopup.Instance.BuyButton.interactable);
            }
        }

        [Fact]
        public void RoomGoldFillsTheSlideOutAndAPaidBreakSlidesItOut()
        {
            using (new GameHarness(false))
            {
                GameHarness.Game.AddCash(1e6, false);
                Run("send Sector/Kitchen OnPurchaseButtonClicked");
                BankOn();
                for (int i = 0; i < 2; i++)
                {
                    Run("send Sector/Kitchen OnPurchaseMoreButtonClicked", "send PiggybankSlideout OnGoldAddedAnimationEvent");
                }
                Assert.Equal("> PiggybankSlideout: active | Gold: 110 | PlusGold: +5", Program.Show("PiggybankSlideout"));
                Assert.Equal("piggybank_slidein", Slide.SlideAnimation.CurrentAnimation);
                Assert.Equal("piggybank_get_gold", Slide.GoldAnimation.CurrentAnimation);

                string log = Run("send PiggybankSlideout OnBreakButtonClicked", "send PiggybankPopup Buy");
                Assert.Equal("> PiggybankPopup/Screen: active | Price: 2元 | Reward: 110 | BuyGoldAmount: +110!", Program.Show("PiggybankPopup/Screen"));
                Assert.False(PiggybankPopup.Instance.BuyButton.CallToActionEnabled);
                Assert.Contains("OnPayFail=6", log);

                AndroidJavaObject.BillingAnswersPaid = true;
                Run("send PiggybankPopup Buy", "send PiggybankPopup Close");
                Assert.Contains("gold_stash", PurchasePopup.Instance.Popup.GetComponent<Animator>().Triggers);
                Assert.Equal("> PurchasePopup/Screen: active | BuyGoldAmount: +110!", Program.Show("PurchasePopup/Screen"));
                Run("send PurchasePopup Close");
                Assert.True(Player.RunUntil(() => !UI.InputBlocked, 2));
                Assert.Equal("piggybank_slideout", Slide.SlideAnimation.CurrentAnimation);
                Assert.Equal("> PiggybankSlideout: active | Gold: 100 | PlusGold: +5", Program.Show("PiggybankSlideout"));
            }
        }

        [Fact]
        public void StoreEntryShowsBankMarksOnlyAboveStartFullBankAnimatesCallsToAction()
        {
            using (new GameHarness())
            {
                Run("send /Shop OnGetMoreGold");
                var entry = Player.Find("IAPStore/Piggybank").GetComponent<PiggyBankPurchaseObjectController>();
                var product = StoreManager.Instance.Catalogue[PiggybankManager.PiggybankProductID];
                BankOn();
                entry.SetData(product, null);
                Assert.False(entry.PurchaseButton.interactable || entry.SalesContainer.activeSelf || entry.HotDealContainer.activeSelf);

                PiggybankManager.Instance.AddGold(PiggybankManager.RewardMoment.RoomPerkPurchase, 300, this);
                Run("send PiggybankSlideout OnGoldAddedAnimationEvent");
                Assert.Equal("piggybank_full", Slide.GoldAnimation.CurrentAnimation);
                product.Sale = new SaleInformation();
                product.Properties["HotDeal"] = "1";
                entry.SetData(product, null);
                string gold = 1250.ToString("N0");
                Assert.EndsWith("bank | Title: " + gold + " | Title: " + gold + " | Price: 2元", Program.Show("IAPStore/Piggybank"));
                Assert.True(entry.PurchaseButton.interactable && entry.HotDealContainer.activeSelf);

                Run("send IAPStore/Piggybank OnPurchase");
                Assert.True(PiggybankPopup.Instance.BuyButton.CallToActionEnabled);
            }
        }

        [Fact]
        public void PurchasePopupTriggerGoldBreakSoundBark()
        {
            using (new GameHarness(false))
            {
                var popup = PurchasePopup.Instance;
                string log = Log(() => popup.OpenPurchasePopup("gold_stash", 500));
                Assert.Contains("gold_stash", popup.Popup.GetComponent<Animator>().Triggers);
                Assert.Equal("> PurchasePopup/Screen: active | BuyGoldAmount: +500!", Program.Show("PurchasePopup/Screen"));
                Assert.Contains("Sound: breakPiggy", log);
                Run("send PurchasePopup Close");
                Assert.False(UI.InputBlocked);

                popup.OpenPurchasePopup("dog", 0);
                Assert.True(UI.InputBlocked);
                Assert.Equal("> PurchasePopup/Screen: active | BuyGoldAmount: ", Program.Show("PurchasePopup/Screen"));
                Assert.Matches("Sound: Bark[12] ", Run("send PurchasePopup PlayDogCompanionBark"));
            }
        }
    }
}
