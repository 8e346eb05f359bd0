/*
 * Exercises in-app purchases and ads against a running game. Each test builds a GameHarness,
 * drives store or advertising calls, and advances frames with Player until a condition holds. It
 * then checks balances, flags, popup text or captured log lines. LogOf swaps Console.Out for a
 * StringWriter so assertions can read what the game printed, and the other test classes reuse it.
 * Billing answers unpaid until AndroidJavaObject.BillingAnswersPaid is set, and h.Start() restarts
 * the game so persisted state can be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using MelriLor.Store;
using UnityEngine;
using Xunit;

namespace Game.Tests.Game
{
    public class PurchaseTests
    {
        static ClickerGameController Game { get { return GameHarness.Game; } }

        /// <summary>
        /// Casts the PayID to int, turns it into a store product id and indexes the loaded
        /// catalogue with it.
        /// </summary>
        static StoreProduct Product(PayID id) { return StoreManager.Instance.Catalogue[StoreManager.GetProductId((int)id)]; }

        // What the game logs while the action runs and, given a condition on the log, then while frames run until it
        // holds (at most 10 s).
        internal static string LogOf(Action run, Func<string, bool> until = null)
        {
            // The previous writer is kept so the finally block restores it even when run or the
            // wait throws; otherwise later output would keep going into this StringWriter.
            var old = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                run();
                if (until != null)
                {
                    // The predicate is evaluated against everything captured so far, so it sees
                    // lines written both by run and by the frames that follow.
                    Player.RunUntil(() => until(log.ToString()), 10);
                }
            }
            finally { Console.SetOut(old); }
            return log.ToString();
        }

        [Fact]
        public void UnpaidGrantsNothingAndAPaidGemPackGivesGoldThatTheNextStartKeeps()
        {
            using (var h = new GameHarness(false))
            {
                double gold = Game.CurrentGoldTotal;
                // Billing still answers unpaid here, so the log must show the pay call and its
                // failure callback, and gold must stay at its starting value.
                string log = LogOf(() => { StoreManager.Instance.PurchaseProduct(Product(PayID.GEM_4)); Player.RunFor(0.2f); });
                Assert.Contains("Android: pay(3)", log);
                Assert.Contains("OnPayFail=3", log);
                Assert.Equal(gold, Game.CurrentGoldTotal);

                // From here billing reports success, so the same product must add 1,300 gold
                // within 2 s of frames and set HasBoughtGold.
                AndroidJavaObject.BillingAnswersPaid = true;
                StoreManager.Instance.PurchaseProduct(Product(PayID.GEM_4));
                Assert.True(Player.RunUntil(() => Game.CurrentGoldTotal == gold + 1300, 2), "the gold was not granted");
                Assert.True(Game.HasBoughtGold);
                Assert.Equal("> PurchasePopup/Screen: active | BuyGoldAmount: +1,300!", GamePlayer.Program.Show("PurchasePopup/Screen"));

                // The restart reloads saved state; keeping the +1,300 and a lifetime purchase
                // count of 1 shows the grant was persisted.
                h.Start();
                Assert.Equal(gold + 1300, Game.CurrentGoldTotal);
                Assert.Equal(1, Game.LifeTimeGoldPurchaseCount);
            }
        }

        [Fact]
        public void PaidSpinPiggyBankAndDogAreGrantedAsTheirKindSaysAndAddExMoneyAwardsGemPacks()
        {
            using (var h = new GameHarness(false))
            {
                bool spin = false;
                // Records the spin callback's result; it is set back to null after the wait so the
                // handler does not outlive this test.
                AdvertisingManager.paySpinResultAction = paid => spin = paid;
                UserConfigManager.Instance.CurrentConfig.EnablePiggybank = true;
                PiggybankManager.Instance.AddGold(PiggybankManager.RewardMoment.RoomPerkPurchase, 10, null);
                // The expected total includes the piggy bank's gold, since buying the bank moves
                // its gold into the total and leaves DefaultGoldAmount in it.
                double gold = Game.CurrentGoldTotal + PiggybankManager.Instance.Gold;

                AndroidJavaObject.BillingAnswersPaid = true;
                foreach (var id in new[] { PayID.GGAD_SPIN, PayID.PIGGY_BANK, PayID.COMPANION_DOG })
                    StoreManager.Instance.PurchaseProduct(Product(id));
                // Only the dog is waited for; the spin and piggy bank checks below rely on those
                // grants having finished by then.
                Assert.True(Player.RunUntil(() => DogCompanionManager.Instance.HasDog, 2), "the dog was not granted");
                AdvertisingManager.paySpinResultAction = null;
                Assert.True(spin);
                Assert.Equal(gold, Game.CurrentGoldTotal);
                Assert.Equal(PiggybankManager.DefaultGoldAmount, PiggybankManager.Instance.Gold);

                // Expects a gain of 100 plus 1,300 gold right after the call, with no frames run
                // in between.
                AdvertisingManager.AddExMoney("0,3");
                Assert.Equal(gold + 100 + 1300, Game.CurrentGoldTotal);
                h.Start();
                Assert.True(DogCompanionManager.Instance.HasDog);
            }
        }

        [Fact]
        public void AWatchedVideoAnswersTrueAndEveryFifthScreenLoadsAnInterstitial()
        {
            using (new GameHarness(false))
            {
                var answers = new List<bool>();
                AdvertisingManager.Instance.ShowVideo(answers.Add);
                Assert.True(Player.RunUntil(() => answers.Count == 1, 2), "the video did not answer");
                Assert.True(answers[0]);

                // Resets the shared screen counter so the count depends only on the ten calls
                // below; two loads from ten calls matches one load per fifth screen.
                AdvertisingManager.changeScreenNum = 0;
                string log = LogOf(() => { for (int i = 0; i < 10; i++) AdvertisingManager.LoadInterstitialAd1(); });
                Assert.Equal(2, Regex.Matches(log, "Android: loadInterstitialAd").Count);
            }
        }
    }
}
