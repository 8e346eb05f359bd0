using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The 2D UI of a room: the unbought panel with its purchase button, or the bought one with name,
/// level, output, cost, progress to the next level and the purchase-more button.
/// </summary>
public class RoomUI : MonoBehaviour
{
    public GameObject LockedGroup;
    public GameObject PurchasedGroup;
    public Text NameText;
    public Text LevelText;
    public Text OutputText;
    public Text CostText;
    public Text ExperienceText;
    public Button PurchaseButton;
    public Button PurchaseMoreButton;
    public Text PurchaseEffectText;

    CurrencyGenerator Generator { get { return GetComponent<Room>().Controller; } }

    public void RefreshData()
    {
        var generator = Generator;
        NameText.text = generator.Name;
        LevelText.text = "Level " + generator.CurrentLevel.Level;
        OutputText.text = string.Format("{0:0.##}/s", generator.Output);
        CostText.text = string.Format("{0:0.##}", generator.Cost);
        RefreshExperience();
    }

    public void RefreshExperience()
    {
        var next = Generator.NextLevel;
        ExperienceText.text = next == null ? "MAX" : string.Format("{0}/{1}", Generator.Count, next.Purchases);
    }

    /// <summary>
    /// The unbought panel or the bought one, with its button usable while the cash is there.
    /// </summary>
    public void RefreshPurchaseableState()
    {
        LockedGroup.SetActive(!Generator.IsPurchased);
        PurchasedGroup.SetActive(Generator.IsPurchased);
        PurchaseButton.interactable = Generator.CanAfford;
        PurchaseMoreButton.interactable = Generator.CanAfford;
    }

    public void OnGameLevelChanged(CurrencyGenerator generator, int oldLevel, int newLevel)
    {
        LevelText.text = "Level " + newLevel;
        RefreshExperience();
        GetComponent<Room>().SetRarityAnimationState();
    }

    public void OnPurchased(bool isUnlocked, bool isPurchase)
    {
        RefreshData();
        RefreshPurchaseableState();
    }

    public void ShowPurchaseEffects(CurrencyGenerator.PurchaseInfo purchaseInfo)
    {
        PurchaseEffectText.gameObject.SetActive(true);
        PurchaseEffectText.text = purchaseInfo.IsUnlocked ? "Unlocked!" : "+1";
    }
}
