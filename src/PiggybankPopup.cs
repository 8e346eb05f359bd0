/*
 * Modal popup that offers the piggy bank product for sale. OpenModalPopup is a coroutine that
 * fills the reward texts from the bank, subscribes to store updates and asks the store to restore
 * purchases. It then waits until Close sets m_closed before closing the popup and unsubscribing.
 * On each store update the piggy bank product is looked up in the catalogue; only when it is found
 * are it and its price recorded and the purchase marked valid. Buy refuses otherwise.
 */
using MelriLor.Core;
using MelriLor.Store;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PiggybankPopup : SingletonInstance<PiggybankPopup>
{
    public Popup Popup;
    public Text Price;
    public Text Reward;
    public Text BuyGoldAmount;
    public DCButton BuyButton;

    private bool m_validPurchase = false;

    private StoreProduct m_product;
    private bool m_closed = true;

    protected override void Awake()
    {
        base.Awake();
    }

    public IEnumerator OpenModalPopup()
    {
        m_closed = false;
        OnPopupOpened();
        var pigMan = SingletonInstance<PiggybankManager>.Instance;
        Reward.text = pigMan.Gold.ToString("N0");
        BuyGoldAmount.text = "+" + pigMan.Gold.ToString("N0") + "!";
        BuyButton.interactable = pigMan.IsEnabled;
        // The call-to-action highlight turns on once the bank reaches CTAGoldLimit, which is 200
        // by default.
        BuyButton.CallToActionEnabled = pigMan.Gold >= pigMan.CTAGoldLimit;
        Popup.OpenPopup();
        Popup.GetComponent<Animator>().ResetTrigger("get_gold");
        // Callers that yield on this coroutine resume only after Close; PiggybankSlideout relies
        // on this to refresh once the popup is gone.
        yield return new WaitUntil(() => m_closed);
        Popup.ClosePopup();
        OnPopupClosed();
    }

    private void OnPopupOpened()
    {
        StoreManager.StoreUpdated += OnStoreUpdated;
        // Called once directly so the price comes from the current catalogue without waiting for
        // an update event.
        OnStoreUpdated();
        Singleton<StoreManager>.Instance.RestorePurchases();
    }

    private void OnPopupClosed()
    {
        StoreManager.StoreUpdated -= OnStoreUpdated;
    }

    private void OnStoreUpdated()
    {
        // Reset before each lookup so that a product missing from a later catalogue makes Buy
        // refuse again.
        m_validPurchase = false;
        Price.text = string.Empty;

        StoreProduct product;
        if (Singleton<StoreManager>.Instance.Catalogue.TryGetProduct(PiggybankManager.PiggybankProductID, out product))
        {
            m_product = product;
            Price.text = StoreManager.GetPriceStr(PiggybankManager.PiggybankProductID);
            m_validPurchase = true;
        }
    }

    public void Close()
    {
        ClickerGameController.Instance._clickerUIController.UnblockInput();
        m_closed = true;
        Popup.ClosePopup();
    }

    public void Buy()
    {
        AdvertisingManager.mLog("PiggybankPopup");
        // A product not found in the catalogue gets the same offline message as having no network.
        if (!m_validPurchase || NetworkState.CurrentState == ReachabilityState.Offline)
        {
            MessagePopup.ShowOfflineMessage();
            return;
        }

        SingletonInstance<PiggybankManager>.Instance.PurchasedFromNormalStore = false;
        Singleton<StoreManager>.Instance.PurchaseProduct(m_product);
    }
}
