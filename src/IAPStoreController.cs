using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Store;
using UnityEngine;

/// <summary>
/// The store screen's controller: while open it lists the catalogue's gem packs (one entry each, made
/// from the template) and the piggy bank's entry, again whenever the catalogue or a sale changes. It is
/// the store's purchase listener: a bought product is granted as its kind says (gold for a gem pack,
/// the sale amount while on sale, the bank's gold for the piggy bank, the dog for the dog companion),
/// the game is saved and the purchase popup celebrates it with its kind's trigger and the gold added.
/// </summary>
public class IAPStoreController : MonoBehaviour
{
    /// <summary>
    /// An image the store screen hands to its entries with their product.
    /// </summary>
    public class IAPImage
    {
    }

    public IAPPurchaseObjectController GemPackTemplate;
    public Transform GemPacks;
    public PiggyBankPurchaseObjectController PiggybankEntry;
    public List<IAPImage> Images = new List<IAPImage>();

    readonly List<IAPPurchaseObjectController> m_gemPacks = new List<IAPPurchaseObjectController>();
    bool m_registered;

    void OnEnable()
    {
        StoreManager.StoreUpdated += Populate;
        StoreManager.ProductSaleUpdated += OnProductSaleUpdated;
        Populate();
    }

    void OnDisable()
    {
        StoreManager.StoreUpdated -= Populate;
        StoreManager.ProductSaleUpdated -= OnProductSaleUpdated;
    }

    void OnProductSaleUpdated(StoreProduct product, bool onSale)
    {
        Populate();
    }

    void Populate()
    {
        ProductCatalogue catalogue = Singleton<StoreManager>.Instance.Catalogue;
        List<StoreProduct> products = catalogue.GetPremiumCurrencyStoreProducts();
        while (m_gemPacks.Count < products.Count)
        {
            IAPPurchaseObjectController entry = Instantiate(GemPackTemplate);
            entry.name = "GemPack" + (m_gemPacks.Count + 1);
            entry.transform.SetParent(GemPacks, false);
            m_gemPacks.Add(entry);
        }
        for (int i = 0; i < m_gemPacks.Count; i++)
        {
            m_gemPacks[i].gameObject.SetActive(i < products.Count);
            if (i < products.Count)
            {
                m_gemPacks[i].SetData(products[i], Images);
            }
        }
        StoreProduct piggybank;
        if (catalogue.TryGetProduct(PiggybankManager.PiggybankProductID, out piggybank))
        {
            PiggybankEntry.SetData(piggybank, Images);
        }
    }

    public void RegisterToStoreEvents()
    {
        if (!m_registered)
        {
            StoreManager.PurchaseSucceeded += OnPurchaseSucceeded;
            m_registered = true;
        }
    }

    /// <summary>
    /// The shop manager that registered it unregisters it as it goes: a store screen that was never
    /// opened gets no OnDestroy of its own.
    /// </summary>
    public void UnregisterFromStoreEvents()
    {
        if (m_registered)
        {
            StoreManager.PurchaseSucceeded -= OnPurchaseSucceeded;
            m_registered = false;
        }
    }

    void OnPurchaseSucceeded(Transaction transaction)
    {
        StoreProduct product = transaction.Product;
        ClickerGameController clicker = ClickerGameController.Instance;
        double goldBefore = clicker.CurrentGoldTotal;
        string trigger = null;
        if (product.Category == "PremiumCurrency")
        {
            clicker.LifeTimeGoldPurchaseCount++;
            clicker.AddGold(product.OnSale ? product.GetPremiumCurrency() : product.GetSalesAmountForProductIdentifier(product.Identifier));
            clicker.HasBoughtGold = true;
            trigger = "gold";
        }
        else if (product.Identifier == PiggybankManager.PiggybankProductID)
        {
            PiggybankManager.Instance.Claim();
            trigger = "gold_stash";
        }
        else if (product.Identifier == DogCompanionManager.DogCompanionProductID)
        {
            DogCompanionManager.Instance.OnPurchased();
            trigger = "dog";
        }
        clicker.SaveableActions++;
        clicker.SaveData();
        Singleton<StoreManager>.Instance.FinishTransaction(transaction);
        if (trigger != null)
        {
            PurchasePopup.Instance.OpenPurchasePopup(trigger, clicker.CurrentGoldTotal - goldBefore);
        }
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
