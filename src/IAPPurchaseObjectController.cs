using System.Collections.Generic;
using MelriLor.Store;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An entry of the store screen that sells one product: its labels and marks, filled by SetData from
/// the product, and the purchase its button starts.
/// </summary>
public abstract class IAPPurchaseObjectController : MonoBehaviour
{
    public string DescriptionString;
    public Text DescriptionText;
    public Text RegularTitle;
    public Text[] Titles = new Text[0];
    public Text Price;
    public GameObject SalesContainer;
    public GameObject HotDealContainer;

    public StoreProduct StoreProduct { get; set; }

    /// <summary>
    /// The labels that show the product's amount.
    /// </summary>
    public IEnumerable<Text> GetTitles
    {
        get { return Titles; }
    }

    public abstract void SetData(StoreProduct item, List<IAPStoreController.IAPImage> images);

    public abstract void OnPurchase();
}
