/*
 * Shows a singleton modal popup that sells the dog companion product. OpenModalPopup marks the
 * popup open, subscribes to store updates, fills in the price, and waits until Close sets the
 * closed flag; it then unsubscribes. Buy purchases the cached product only when the catalogue
 * lookup succeeded and the network is not offline.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;
using MelriLor.Store;

public class DogCompanionPopup : SingletonInstance<DogCompanionPopup>
{
    [SerializeField] public Popup Popup = null;
    [SerializeField] public Text Price = null;
    [SerializeField] public Text Reward = null;
    [SerializeField] public DCButton BuyButton = null;
    private bool m_validPurchase = false;
    private StoreProduct m_product = null;

    private bool m_closed = true;

    protected override void Awake()
    {

        base.Awake();
    }

    public IEnumerator OpenModalPopup()
    {
        // A second call while open logs and ends at once, so only one coroutine waits on the flag.
        if (!m_closed)
        {
            Debug.Log("Already open");
            yield break;
        }
        m_closed = false;

        OnPopupOpened();

        var manager = SingletonInstance<DogCompanionManager>.Instance;
        BuyButton.interactable = manager.IsEnabled;

        Popup.OpenPopup();
        
        // Close sets m_closed; the coroutine then resumes, closes the popup and drops the store
        // subscription.
        yield return new WaitUntil(() => m_closed);
        Popup.ClosePopup();
        OnPopupClosed();
    }

    private void OnPopupOpened()
    {
        // Subscribing before the restore lets updates it triggers refresh the price.
        StoreManager.StoreUpdated += OnStoreUpdated;
        OnStoreUpdated();
        StoreManager.Instance.RestorePurchases();
    }

    private void OnPopupClosed()
    {
        StoreManager.StoreUpdated -= OnStoreUpdated;
    }

    // Destroyed while open, the waiting coroutine ends without OnPopupClosed.
    private void OnDestroy()
    {
        OnPopupClosed();
    }

    private void OnStoreUpdated()
    {
        // Reset first, so a failed lookup blanks the price and makes Buy show the offline message.
        m_validPurchase = false;
        Price.text = string.Empty;

        StoreProduct product = null;
        if (StoreManager.Instance.Catalogue.TryGetProduct(DogCompanionManager.DogCompanionProductID, out product))
        {
            m_product = product;
            Price.text = StoreManager.GetPriceStr(DogCompanionManager.DogCompanionProductID);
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
        AdvertisingManager.mLog("DogCompanionPopup");
        if (!m_validPurchase || NetworkState.CurrentState == ReachabilityState.Offline)
        {
            MessagePopup.ShowOfflineMessage();
            return;
        }
        StoreManager.Instance.PurchaseProduct(m_product, null);
    }
}
