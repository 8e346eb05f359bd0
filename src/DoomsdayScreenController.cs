using System;
using UnityEngine;

/// <summary>
/// The doomsday screen, which holds the share panel.
/// </summary>
public class DoomsdayScreenController : MonoBehaviour
{
    public GameObject SharePanel;

    /// <summary>
    /// The doomsday button: the red button and the siren, the game's restart, then the apocalypse's own
    /// sound and the share panel dressed with it.
    /// </summary>
    public void CauseDoomsday()
    {
        SoundManager.Instance.PlaySoundType(ClickerSound.redButton);
        SoundManager.Instance.PlaySoundType(ClickerSound.siren);
        ClickerGameController.Instance.CauseDoomsday();
        var apocalypse = ApocalypseDataManager.Instance.GetApocalypse();
        ClickerSound sound;
        if (apocalypse != null && Enum.TryParse(apocalypse.Name, out sound))
        {
            SoundManager.Instance.PlaySoundType(sound);
        }
        SharePanel.SetActive(true);
        SharePanel.GetComponent<SocialSharePanel>().Populate(apocalypse);
    }

    public void CloseSharePanel()
    {
        SharePanel.SetActive(false);
    }
}
