/*
 * Generic purchase-result popup. It blocks input, opens, fires the given animator trigger and
 * shows the gold granted; Close unblocks input. The gold_stash trigger also plays the break-piggy
 * sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchasePopup : SingletonInstance<PurchasePopup>
{
    public Popup Popup;
    public Text BuyGoldAmount;

    public void OpenPurchasePopup(string trigger, double gold)
    {
        ClickerGameController.Instance._clickerUIController.BlockInput();
        Popup.OpenPopup();
        Popup.GetComponent<Animator>().SetTrigger(trigger);

        // Zero or negative gold clears the label rather than showing +0.
        if (gold > 0)
        {
            BuyGoldAmount.text = "+" + gold.ToString("N0") + "!";
        }
        else
        {
            BuyGoldAmount.text = string.Empty;
        }

        if(trigger == "gold_stash")
        {
            SoundManager.Instance.PlaySoundType(ClickerSound.breakPiggy, 0.3f);
        }
    }

    public void PlayDogCompanionBark()
    {
        DogIAPController dogIAP = SingletonInstance<Sector>.Instance.DogIAPController;
        // Plays a random bark clip from the sector's dog controller at its set volume.
        SoundManager.Instance.PlaySound(dogIAP.barkAudio.GetRandom(), dogIAP.barkVolume);
    }

    public void Close()
    {
        ClickerGameController.Instance._clickerUIController.UnblockInput();
        Popup.ClosePopup();
    }
}
