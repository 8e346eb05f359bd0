using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Store;
using UnityEngine.UI;

/// <summary>
/// Store entry for a gem pack: the pack's amount (the sale amount while on sale), its price and its
/// hot deal mark; the purchase goes to the store.
/// </summary>
public class PremiumCurrencyPurchaseObjectController : IAPPurchaseObjectController
{
    public override void SetData(StoreProduct item, List<IAPStoreController.IAPImage> images)
    {
        StoreProduct = item;
        RegularTitle.SetText(item.GetRegularAmount().ToString("N0"));
        SalesContainer.SetActive(item.OnSale);
        foreach (Text title in GetTitles)
        {
            title.SetText(item.GetPremiumCurrency().ToString("N0"));
        }
        Price.text = item.PurchaseInformation.Pricing != null ? item.PurchaseInformation.Pricing.GetLocalisedPrice() : string.Empty;
        HotDealContainer.SetActive(item.IsHotDeal());
    }

    public override void OnPurchase()
    {
        Singleton<StoreManager>.Instance.PurchaseProduct(StoreProduct);
    }
}
