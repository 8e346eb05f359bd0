/*
 * Exercises the store manager inside a running game: the remote GameData catalogue and its prices,
 * sale priority and expiry, the store screen and its payment path, sales from the remote config,
 * and the Android answers to restore and promoted-product calls. Each test starts a GameHarness,
 * which builds the game and runs frames until it is ready, and disposes it at the end. Gems, Price
 * and Sale turn pay ids into catalogue products, read localised prices and build sales whose
 * multiplier sits in Data. Handlers on the static store events are added before the code that
 * raises them and removed afterwards.
 */
using System;
using System.Collections.Generic;
using MelriLor.Store;
using UnityEngine;
using Xunit;

namespace Game.Tests.Game
{
    public class StoreTests
    {
        // Starts on a GameData resource with this catalogue; at the first StoreUpdated it has this many products.
        static void StartOn(string catalogue, int products, Action check)
        {
            // -1 means "not raised yet", so a catalogue with zero products still ends the wait.
            // Only the first StoreUpdated is recorded, so a later update, such as one after prices
            // arrive, cannot change the asserted count.
            int count = -1;
            Action updated = () => { if (count < 0) count = StoreManager.Instance.Catalogue.Products.Count; };
            // Subscribed before the harness exists because the game may raise the event while it
            // starts. It is removed in finally, so a failed assertion does not leave a handler on
            // the static event.
            StoreManager.StoreUpdated += updated;
            try
            {
                // The catalogue JSON goes into the seed as a string value, so its quotes are
                // escaped with backslashes. The server gets one GameData resource at version 1.
                using (new GameHarness(true, @"{""resources"": [{""name"": ""GameData"", ""version"": ""1"", ""values"": {""catalogue"": """ + catalogue.Replace("\"", "\\\"") + @"""}}]}"))
                {
                    // Frames run for at most 5 seconds while waiting for the handler to record a
                    // count.
                    Assert.True(Player.RunUntil(() => count >= 0, 5), "StoreUpdated was not raised");
                    Assert.Equal(products, count);
                    check();
                }
            }
            finally { StoreManager.StoreUpdated -= updated; }
        }

        /// <summary>
        /// Turns a pay id into its product identifier, then indexes the live catalogue, so the
        /// result reflects whatever catalogue is loaded at the time of the call.
        /// </summary>
        static StoreProduct Gems(int payId) { return StoreManager.Instance.Catalogue[StoreManager.GetProductId(payId)]; }

        static string Price(StoreProduct p) { return p.PurchaseInformation.Pricing.GetLocalisedPrice(); }

        /// <summary>
        /// The multiplier is stored as a string so that the test below can check how it is parsed
        /// under another culture.
        /// </summary>
        static SaleInformation Sale(string name, long priority, string multiplier, DateTime expires, params int[] gems)
        {
            var sale = new SaleInformation { Name = name, Priority = priority, Expires = expires, Data = new Dictionary<string, object> { { "Multiplier", multiplier } } };
            foreach (int g in gems) sale.ProductsIdentifiers.Add(StoreManager.GetProductId(g));
            return sale;
        }

        [Fact]
        public void ProductInfoIsRequestedOnceTheRemoteCatalogueIsIn()
        {
            string gems = StoreManager.GetProductId((int)PayID.GEM_4);
            // The catalogue has two products: the gem pack, whose Amount property of 1300 becomes
            // its premium currency, and one product without properties.
            StartOn(@"{""products"": [{""identifier"": """ + gems + @""", ""category"": ""PremiumCurrency"", ""properties"": {""Amount"": 1300}}, {""identifier"": ""ggad_spin""}]}", 2, () =>
            {
                // Prices are only present if product info was requested after the remote catalogue
                // arrived; they are shown with the 元 sign.
                Assert.Equal("30元", Price(Gems(3)));
                Assert.Equal("1元", Price(StoreManager.Instance.Catalogue["ggad_spin"]));
                Assert.Equal(3, StoreManager.GetPayId(gems));
                Assert.Same(Gems(3), StoreManager.GetStoreProduct(gems));
                Assert.Equal(1300, Gems(3).GetPremiumCurrency());
            });
            // A remote catalogue that is not an object leaves the bundled one, priced.
            StartOn("[1]", 8, () => Assert.Equal("2元", Price(StoreManager.Instance.Catalogue[PiggybankManager.PiggybankProductID])));
        }

        /// <summary>
        /// Low covers pay ids 0 and 1 with multiplier 1.5, and high covers pay id 0 with multiplier
        /// 2. The same recorder collects the sale and per-product events in order.
        /// </summary>
        [Fact]
        public void TheHighestPrioritySaleHoldsAProductAndDisablingItGivesTheOtherBack()
        {
            using (new GameHarness(false))
            {
                var store = StoreManager.Instance;
                var events = new List<string>();
                Action<SaleInformation> enabled = s => events.Add("+" + s.Name), disabled = s => events.Add("-" + s.Name);
                Action<StoreProduct, bool> updated = (p, on) => events.Add(StoreManager.GetPayId(p.Identifier) + (on ? "on" : "off"));
                StoreManager.SaleEnabled += enabled;
                StoreManager.SaleDisabled += disabled;
                StoreManager.ProductSaleUpdated += updated;
                var low = Sale("low", 1, "1.5", DateTime.UtcNow.AddHours(1), 0, 1);
                var high = Sale("high", 2, "2", DateTime.UtcNow.AddHours(1), 0);
                store.EnableSale(low);
                store.EnableSale(high);
                // Product events come before their sale event: enabling low turns on 0 and 1, then
                // enabling high takes 0 again.
                Assert.Equal(new[] { "0on", "1on", "+low", "0on", "+high" }, events);
                // Worked amounts from the base packs 100 and 300: 100 × 2 = 200 under high, and
                // 300 × 1.5 = 450 under low.
                Assert.Equal(200, Gems(0).GetPremiumCurrency());
                Assert.Equal(450, Gems(1).GetPremiumCurrency());
                var culture = System.Globalization.CultureInfo.CurrentCulture;
                // Parsing "1.5" under de-DE must still give 1.5, otherwise pack 1 would no longer
                // come to 450.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");   // a comma decimal separator
                Assert.Equal(450, Gems(1).GetPremiumCurrency());
                System.Globalization.CultureInfo.CurrentCulture = culture;

                events.Clear();
                store.DisableSale(high);
                // Disabling high releases product 0, announces the sale's removal, and then hands
                // product 0 back to low. Only the first three events are compared.
                Assert.Equal(new[] { "0off", "-high", "0on" }, events.GetRange(0, 3));
                Assert.Same(low, Gems(0).Sale);
                // 100 × 1.5 = 150, because low's multiplier now applies to product 0.
                Assert.Equal(150, Gems(0).GetPremiumCurrency());
                Assert.Equal(new[] { low }, store.ActiveSales);
                StoreManager.SaleEnabled -= enabled;
                StoreManager.SaleDisabled -= disabled;
                StoreManager.ProductSaleUpdated -= updated;
            }
        }

        [Fact]
        public void SalesExpireAtTheMinuteCheckAlsoAfterAnExpiredOneWasEnabled()
        {
            using (new GameHarness(false))
            {
                var store = StoreManager.Instance;
                // The check runs as the first sale is enabled: an expired one goes at once.
                store.EnableSale(Sale("old", 1, "2", DateTime.UtcNow.AddMinutes(-1), 0));
                Assert.Null(Gems(0).Sale);

                // The harness does not reset timeScale here.
                Time.timeScale = 1000;   // a game minute passes in a few frames
                // Half a second at this scale lets the minute check come round before the next
                // sale is enabled.
                Player.RunFor(0.5f);
                // This sale is still valid when enabled and expires one second later, so only a
                // later check can remove it.
                store.EnableSale(Sale("new", 1, "2", DateTime.UtcNow.AddSeconds(1), 0));
                Assert.NotNull(Gems(0).Sale);
                // The expiry is seen through the product losing its sale within 5 seconds, and
                // then through ActiveSales becoming empty.
                Assert.True(Player.RunUntil(() => Gems(0).Sale == null, 5), "the sale did not expire");
                Assert.Empty(store.ActiveSales);
            }
        }

        // What the store screen shows, once the store has its prices.
        static string OpenStore()
        {
            // The screen shows prices, so frames run until pay id 4 exists and has pricing, for at
            // most 5 seconds.
            Assert.True(Player.RunUntil(() => Gems(4) != null && Gems(4).PurchaseInformation.Pricing != null, 5));
            // Sends the Shop's OnGetMoreGold to open the store. Show returns the screen as "Label:
            // value" text.
            GamePlayer.Program.Run("send /Shop OnGetMoreGold");
            return GamePlayer.Program.Show("/IAPStore");
        }

        [Fact]
        public void StoreScreenListsTheGemPacksAndTheBankAndATapStartsThePayment()
        {
            using (new GameHarness())
            {
                // Five gem packs in order, with Hot deal on the 2,500 pack, then the piggy bank
                // entry showing 100 at 2元. Amounts of a thousand or more use a thousands
                // separator.
                Assert.Equal("> /IAPStore: active | Title: Gold | Amount: 100 | Price: 3元 | Amount: 300 | Price: 8元 | Amount: 600 | Price: 15元 | "
                    + "Amount: 1,300 | Price: 30元 | HotDeal: Hot deal | Amount: 2,500 | Price: 50元 | Description: All the gold in the piggy bank | Title: 100 | Price: 2元",
                    OpenStore());
                // BillingAnswersPaid is not set here, so the tap reaches the Android pay call but
                // ends in OnPayFail and no gold is added.
                string log = PurchaseTests.LogOf(() => { GamePlayer.Program.Run("send /IAPStore/GemPacks/GemPack2 OnPurchase"); Player.RunFor(0.2f); });
                Assert.Contains("Android: pay(1)", log);
                Assert.Contains("OnPayFail=1", log);
                Assert.Equal(0, GameHarness.Game.CurrentGoldTotal);
            }
        }

        [Fact]
        public void SalesFromTheRemoteConfigMarkTheirPackAndAPaidSalePackGivesTheSaleAmountButExpiredOnesAreNotEnabled()
        {
            // Two sales with differing expiry dates: Winter runs until 2099 with multiplier 1.5,
            // and Spring's date has already passed with multiplier 2.
            const string seed = @"{""resources"": [{""name"": ""Sales"", ""version"": ""1"", ""payload"": {""assets"": {""Sales"": [
                {""Name"": ""Winter"", ""Priority"": 1, ""Expires"": ""2099-01-01T00:00:00Z"", ""ProductsIdentifiers"": [""a83f03c6fe4544e2ad144ab28bfd74f0""], ""Data"": {""Multiplier"": 1.5}},
                {""Name"": ""Spring"", ""Priority"": 2, ""Expires"": ""2020-05-01T00:00:00Z"", ""ProductsIdentifiers"": [""a861af6fb8dd40ec918f97c263e24bd7""], ""Data"": {""Multiplier"": 2}}]}}}]}";
            using (new GameHarness(true, seed))
            {
                // The 600 pack shows a sale amount of 900, which is 600 × 1.5 from Winter.
                Assert.Contains("Amount: 300 | Price: 8元 | Amount: 600 | Sale: Sale | SaleAmount: 900 | Price: 15元 | Amount: 1,300", OpenStore());
                // Spring's expiry is past, so it is never enabled and Winter is the single active
                // sale.
                Assert.Equal("Winter", Assert.Single(StoreManager.Instance.ActiveSales).Name);

                // With billing answering paid, buying GemPack3 credits the sale amount of 900
                // rather than the base 600.
                AndroidJavaObject.BillingAnswersPaid = true;
                GamePlayer.Program.Run("send /IAPStore/GemPacks/GemPack3 OnPurchase");
                // The wait's result is not checked; the Assert.Equal after it gives the failure.
                Player.RunUntil(() => GameHarness.Game.CurrentGoldTotal == 900, 2); Assert.Equal(900, GameHarness.Game.CurrentGoldTotal);
            }
        }

        [Fact]
        public void OnAndroidRestoreFinishesAndPromotedProductRequestsFail()
        {
            using (new GameHarness(false))
            {
                var raised = new List<string>();
                Action restored = () => raised.Add("restored"), visibility = () => raised.Add("visibility"), order = () => raised.Add("order");
                StoreManager.RestorePurchasesFinished += restored;
                StoreManager.FetchPromotedProductVisibilityFail += visibility;
                StoreManager.UpdatePromotedProductsOrderFail += order;
                var store = StoreManager.Instance;
                Player.Find("StoreManager").SendMessage("RestorePurchases");
                store.FetchProductVisibility(Gems(0).Identifier);
                store.UpdatePromotedProductsOrder(new List<string> { Gems(0).Identifier });
                StoreManager.RestorePurchasesFinished -= restored;
                StoreManager.FetchPromotedProductVisibilityFail -= visibility;
                StoreManager.UpdatePromotedProductsOrderFail -= order;
                // The handlers were already removed, yet all three entries are present, so each
                // call raised its event before it returned.
                Assert.Equal(new[] { "restored", "visibility", "order" }, raised);
                Assert.Empty(store.PromotedProductOrder);

                // Nothing to continue on Android once the game is ready.
                Assert.False(store.CanContinueAppStorePurchase());
                // Nothing is pending to continue, so the test only requires that this returns
                // without throwing.
                ShopManager.Instance.iapController.ProcessPromotedIAPIfNeeded();
            }
        }
    }
}
