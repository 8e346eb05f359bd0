using MelriLor.Core;
using MelriLor.Store;
using UnityEngine;

/// <summary>
/// The store screen's controller. It is the store's purchase listener: a bought product is granted as
/// its kind says (gold for a gem pack, the bank's gold for the piggy bank, the dog for the dog
/// companion), and the game is saved.
/// </summary>
public class IAPStoreController : MonoBehaviour
{
    /// <summary>
    /// An image the store screen hands to its entries with their product.
    /// </summary>
    public class IAPImage
    {
    }

    bool m_registered;

    public void RegisterToStoreEvents()
    {
        if (!m_registered)
        {
            StoreManager.PurchaseSucceeded += OnPurchaseSucceeded;
            m_registered = true;
        }
    }

    void OnDestroy()
    {
        if (m_registered)
        {
            StoreManager.PurchaseSucceeded -= OnPurchaseSucceeded;
        }
    }

    void OnPurchaseSucceeded(Transaction transaction)
    {
        StoreProduct product = transaction.Product;
        ClickerGameController clicker = ClickerGameController.Instance;
        if (product.Category == "PremiumCurrency")
        {
            clicker.LifeTimeGoldPurchaseCount++;
            clicker.AddGold(product.GetSalesAmountForProductIdentifier(product.Identifier));
            clicker.HasBoughtGold = true;
        }
        else if (product.Identifier == PiggybankManager.PiggybankProductID)
        {
            PiggybankManager.Instance.Claim();
        }
        else if (product.Identifier == DogCompanionManager.DogCompanionProductID)
        {
            DogCompanionManager.Instance.OnPurchased();
        }
        clicker.SaveableActions++;
        clicker.SaveData();
        Singleton<StoreManager>.Instance.FinishTransaction(transaction);
    }

    /// <summary>
    /// Continues a purchase the player started from the App Store's promotion, once the game is ready.
    /// </summary>
    public void ProcessPromotedIAPIfNeeded()
    {
        if (Singleton<StoreManager>.Instance.CanContinueAppStorePurchase())
        {
            Singleton<StoreManager>.Instance.ContinueAppStorePurchase();
        }
    }
}
