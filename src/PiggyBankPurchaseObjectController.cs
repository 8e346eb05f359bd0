/*
 * Fills one store tile for the piggy bank product and routes a tap on it. SetData writes the
 * bank's current gold from PiggybankManager into the regular title and every sale title. It shows
 * the sale and hot-deal containers according to the product's flags, fills in the localized price
 * and then refreshes the button. OnPurchase checks reachability first. It then either opens
 * PiggybankPopup as a coroutine or, when ShowPopup is false, marks the manager as buying from the
 * normal store and purchases straight through StoreManager.
 */
using MelriLor.Core;
using MelriLor.Store;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PiggyBankPurchaseObjectController : IAPPurchaseObjectController
{
    public DCButton PurchaseButton;
    public bool ShowPopup = true;

    public override void SetData(StoreProduct item, List<IAPStoreController.IAPImage> images)
    {
        PiggybankManager pigMan = SingletonInstance<PiggybankManager>.Instance;

        this.StoreProduct = item;

        // Update description
        if (DescriptionString != null && DescriptionText != null)
        {
            DescriptionText.SetText(DescriptionString);
        }
            
        if (RegularTitle != null)
        {
            RegularTitle.SetText(pigMan.Gold.ToString("N0"));
        }

        if (item.OnSale)
        {
            if (SalesContainer != null)
            {
                SalesContainer.SetActive(true);
            }

            // Both branches show the banked gold rather than a product amount, so the titles read
            // the same with or without a sale; only the SalesContainer visibility differs.
            string productAmountString = pigMan.Gold.ToString("N0");
            foreach (Text title in GetTitles)
            {
                if (title != null)
                {
                    title.SetText(productAmountString);
                }
            }
        }
        else
        {
            if (SalesContainer != null)
            {
                SalesContainer.SetActive(false);
            }

            string productAmountString = pigMan.Gold.ToString("N0");
            foreach (Text title in GetTitles)
            {
                title.SetText(productAmountString);
            }
        }
        
        if (Price != null)
        {
            // With no purchase information or pricing the label is emptied, so a price from an
            // earlier product is not left showing.
            if (StoreProduct.PurchaseInformation != null && StoreProduct.PurchaseInformation.Pricing != null)
            {
                Price.text = StoreProduct.PurchaseInformation.Pricing.GetLocalisedPrice();
            }
            else
            {
                Price.text = string.Empty;
            }
        }

        // Deal with the hotdeal stuff
        if (HotDealContainer != null)
        {
            HotDealContainer.SetActive(StoreProduct.IsHotDeal());
        }

        UpdateButton();
    }

    private void UpdateButton()
    {
        if (PurchaseButton != null)
        {
            // The button works only once the bank is enabled and holds something other than the
            // starting 100 gold, so a bank just reset by a claim cannot be bought.
            PurchaseButton.interactable = SingletonInstance<PiggybankManager>.Instance.IsEnabled && SingletonInstance<PiggybankManager>.Instance.Gold != PiggybankManager.DefaultGoldAmount;
        }
    }

    public override void OnPurchase()
    {
        if (NetworkState.CurrentState == ReachabilityState.Offline)
        {
            MessagePopup.ShowOfflineMessage();
            return;
        }

        if (ShowPopup)
        {
            // A bank at exactly the default amount makes the tap do nothing, matching the disabled
            // button.
            if (SingletonInstance<PiggybankManager>.Instance.Gold != PiggybankManager.DefaultGoldAmount)
            {
                StartCoroutine(ShowPiggybankPopup());
            }
        } else
        {
            AdvertisingManager.mLog("PiggyBankPurchaseObjectController");
            // Set before the purchase call so code handling the purchase can tell this path from
            // PiggybankPopup.Buy, which sets it to false.
            SingletonInstance<PiggybankManager>.Instance.PurchasedFromNormalStore = true;
            Singleton<StoreManager>.Instance.PurchaseProduct(StoreProduct);
        }
    }

    private IEnumerator ShowPiggybankPopup()
    {
        yield return SingletonInstance<PiggybankPopup>.Instance.OpenModalPopup();
    }
}
