using System;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Storage;
using UnityEngine;
using Xunit;

namespace Game.Tests.Game
{
    public class GameDataTests
    {
        // Remote data: settings off the defaults, a small bank open from the start, tiers out of order.
        const string Seed = @"{""resources"": [{""name"": ""GameData"", ""version"": ""1"", ""values"": {},
            ""payload"": {""assets"": {""game_data"": {""results"": [
            {""name"": ""Settings"", ""pattern"": [[""Setting"", ""Value""], [""AD_BOOST_EXPIRATION_MIN"", 45], [""WELCOME_BACK_VIDEO_COOLDOWN"", 600], [""INITIAL_SHARE_BONUS"", 3]]},
            {""name"": ""Unlockables"", ""pattern"": [[""Unlockable"", ""UnlockedOnNewProfile""], [""ShopScreen"", true]]},
            {""name"": ""Piggybank"", ""pattern"": [[""Key"", ""Value""], [""GoldFromRoomPerkPurchase"", 7], [""UnlockOnDoomsday"", 0], [""MaximumGold"", 120]]},
            {""name"": ""CoinCloner"", ""pattern"": [[""NumMultipliers"", ""Cost""], [3, 20], [1, 10]]}]}}}}]}";

        const PiggybankManager.RewardMoment Perk = PiggybankManager.RewardMoment.RoomPerkPurchase;

        [Fact]
        public void TablesSetTheRulesAndTheSaveCarriesThemToTheNextStart()
        {
            using (var h = new GameHarness(true, Seed))
            {
                GameHarness.Ready();
                Assert.Equal(45, SettingsManager.Instance.AdBoostExpirationMinutes);
                Assert.Equal(600, SettingsManager.Instance.WelcomeBackVideoCooldown);
                Assert.Equal(3f, InvestorManager.Instance.Bonus);

                var bank = PiggybankManager.Instance;
                bank.AddGold(Perk, 2, this);
                Assert.Equal(114, bank.Gold);
                bank.AddGold(Perk, 1, this);
                Assert.Equal(120, bank.Gold);
                bank.Claim();
                Assert.Equal(120, GameHarness.Game.CurrentGoldTotal);
                bank.AddGold(Perk, 1, this);

                var shop = ShopManager.Instance;
                Assert.Equal(10, shop.GetCoinClonerCost());
                shop.MultiplierPurchased();
                shop.MultiplierPurchased();
                Assert.Equal(4, shop.CoinClonerMultiplier);
                Assert.Equal(20, shop.GetCoinClonerCost());
                GameHarness.Game.SaveData();

                Restart(h, save => { });
                Assert.Equal(120, GameHarness.Game.CurrentGoldTotal);
                Assert.Equal(107, PiggybankManager.Instance.Gold);
                Assert.Equal(4, ShopManager.Instance.CoinClonerMultiplier);
                Assert.Equal(3, ShopManager.Instance.NumCoinCloners);
            }
        }

        [Fact]
        public void PiggyBankOpensByConfigOrByResetsWithTheShopUnlockedAndClampsTheSave()
        {
            using (var h = new GameHarness(false))
            {
                var bank = PiggybankManager.Instance;
                bank.AddGold(Perk, 1, this);
                bank.Claim();
                Assert.Equal(0, GameHarness.Game.CurrentGoldTotal);

                UserConfigManager.Instance.CurrentConfig.EnablePiggybank = true;
                bank.AddGold(Perk, 1, this);
                Assert.Equal(105, bank.Gold);

                // Enough resets, but the shop is locked.
                Restart(h, save =>
                {
                    save["LifeTimeResets"] = 3;
                    save["Piggybank"] = new Dictionary<string, object> { { "PiggybankGold", 2000 } };
                    save["Tutorials"] = new Dictionary<string, object> { { "Unlocked", new List<object>() } };
                });
                Assert.Equal(1250, PiggybankManager.Instance.Gold);
                PiggybankManager.Instance.Claim();
                Assert.Equal(1250, PiggybankManager.Instance.Gold);

                Restart(h, save =>
                {
                    save["Piggybank"] = new Dictionary<string, object> { { "PiggybankGold", 50 } };
                    save["Tutorials"] = new Dictionary<string, object> { { "Unlocked", new List<object> { "ShopScreen" } } };
                });
                Assert.Equal(100, PiggybankManager.Instance.Gold);
                PiggybankManager.Instance.AddGold(Perk, 3, this);
                PiggybankManager.Instance.Claim();
                Assert.Equal(115, GameHarness.Game.CurrentGoldTotal);
            }
        }

        [Fact]
        public void ShopSaveInTheOldFormatCountsThreePerMultiplier()
        {
            using (var h = new GameHarness(false))
            {
                ShopManager.Instance.MultiplierPurchased();
                GameHarness.Game.SaveData();

                Restart(h, save => ((Dictionary<string, object>)save["Shop"])["MultipliersPurchased"] = 4);
                Assert.Equal(12, ShopManager.Instance.CoinClonerMultiplier);
                Assert.Equal(4, ShopManager.Instance.NumCoinCloners);
                Assert.Equal(20, ShopManager.Instance.GetCoinClonerCost());
            }
        }

        // Edits the stored save and starts again.
        static void Restart(GameHarness h, Action<Dictionary<string, object>> edit)
        {
            string saved;
            Assert.True(KeyValueStorage.TryGetValue(ClickerGameController.SaveKey, out saved));
            var data = (Dictionary<string, object>)Json.Deserialize(saved);
            edit(data);
            KeyValueStorage.SetValue(ClickerGameController.SaveKey, Json.Serialize(data));
            KeyValueStorage.Flush();
            h.Start();
            GameHarness.Ready();
        }
    }
}
