/*
 * On-screen bank widget showing the balance and a break button. While enabled it listens to
 * OnGoldChanged, adding each delta into a pending +gold label and playing the gold animation. An
 * animation event later folds the pending amount into the balance label. The panel slides in when
 * the bank moves away from 100 gold and out when it returns there. The break button opens
 * PiggybankPopup; once the popup closes, the widget refreshes and slides out if the bank was
 * claimed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PiggybankSlideout : MonoBehaviour
{
	public PiggybankSlideoutAnimation SlideoutAnimation;
	public Text GoldLabel;
    public DCButton BreakButton;
    public Text PlusGoldTextLabel;

    private int m_goldLabelValue = 0;
    private int m_plusgoldValue = 0;

    void OnEnable()
    {
        PiggybankManager piggy = SingletonInstance<PiggybankManager>.Instance;
        Refresh(piggy.Gold);
        // Subscribed here and removed in OnDisable, so a disabled slideout receives no gold
        // changes.
        piggy.OnGoldChanged += OnPiggybankGoldChanged;
    }

    /// <summary>
    /// OnEnable comes before the save and the Piggybank table are loaded: once the game is ready the
    /// label takes the loaded bank.
    /// </summary>
    IEnumerator Start()
    {
        yield return new WaitUntil(() => ClickerGameController.Instance != null && ClickerGameController.Instance.GoodToGo);
        Refresh(SingletonInstance<PiggybankManager>.Instance.Gold);
    }

    void OnDisable()
    {
        PiggybankManager piggy = SingletonInstance<PiggybankManager>.Instance;
        if (piggy != null)
        {
            piggy.OnGoldChanged -= OnPiggybankGoldChanged;
        }
    }

    void Refresh(int gold)
    {
        GoldLabel.text = gold.ToString("N0");
        m_goldLabelValue = gold;

        // The interactable check reads the manager's live Gold, while the call-to-action flag uses
        // the passed value, which trails the live balance until the gold animation event.
        BreakButton.interactable = SingletonInstance<PiggybankManager>.Instance.IsEnabled && SingletonInstance<PiggybankManager>.Instance.Gold != PiggybankManager.DefaultGoldAmount;
        BreakButton.CallToActionEnabled = gold >= SingletonInstance<PiggybankManager>.Instance.CTAGoldLimit;

        // Full animation only on an exact match with MaxGold, which AddGold's capping can reach.
        if (gold == SingletonInstance<PiggybankManager>.Instance.MaxGold)
        {
            SlideoutAnimation.AnimateFull();
        }
    }

    void OnPiggybankGoldChanged(int delta)
    {
        // Deltas add up until the animation event consumes them, e.g. two quick gains of 1 and 5
        // show +6.
        m_plusgoldValue += delta;
        PlusGoldTextLabel.text = "+" + m_plusgoldValue;

        SlideoutAnimation.AnimateGold();

        // Visibility follows the live balance, so a gain that leaves the default amount slides the
        // panel in.
        bool shouldBeVisible = SingletonInstance<PiggybankManager>.Instance.Gold != PiggybankManager.DefaultGoldAmount;
        if (shouldBeVisible && !SlideoutAnimation.IsVisible)
        {
            SlideoutAnimation.SlideIn();
        }
        else if (!shouldBeVisible && SlideoutAnimation.IsVisible)
        {
            SlideoutAnimation.SlideOut();
        }
    }

    public void SlideInAnimFinished()
    {
    }

	public void OnBreakButtonClicked()
	{
        PiggybankManager piggy = SingletonInstance<PiggybankManager>.Instance;
        if (piggy.Gold != PiggybankManager.DefaultGoldAmount)
        {
            StartCoroutine(ShowPiggybankPopup());
        }
    }

    private IEnumerator ShowPiggybankPopup()
    {
        yield return SingletonInstance<PiggybankPopup>.Instance.OpenModalPopup();

        PiggybankManager piggy = SingletonInstance<PiggybankManager>.Instance;
        // Refreshed after the popup closes so the label shows a claim made inside it.
        Refresh(piggy.Gold);
        
        // Only hide the slideout if the piggy was definitely broken
        if (piggy.Gold == PiggybankManager.DefaultGoldAmount)
        {
            // Input stays blocked through the 0.1 s delay and the 0.5 s slide-out, so no click
            // reaches the widget mid-animation.
            ClickerGameController.Instance._clickerUIController.BlockInput();

            yield return new WaitForSeconds(0.1f);
            ResetPlusGold();
            SlideoutAnimation.SlideOut();

            // Let animation play out before re-enabling click input
            yield return new WaitForSeconds(0.5f);
            ClickerGameController.Instance._clickerUIController.UnblockInput();
        }

    }

    public void OnGoldAddedAnimationEvent()
    {
        // Example: a label at 120 with 6 pending refreshes to 126.
        Refresh(m_goldLabelValue + m_plusgoldValue);
        // Cleared so the gain just folded into the label is not added again at the next event.
        ResetPlusGold();
    }

    public void ResetPlusGold()
    {
        m_plusgoldValue = 0;
    }
}
