using UnityEngine;

/// <summary>
/// The popup a tapped IVI drone opens: it keeps the drone it was opened for and shows its screen.
/// Watch plays a video for the drone's prize; Close lets the drone go.
/// </summary>
public class IviPopup : SingletonInstance<IviPopup>
{
    public GameObject Popup;

    IVIPresent m_present;

    public void SetIviPresent(IVIPresent present)
    {
        m_present = present;
    }

    public void ShowIviPopup()
    {
        Popup.SetActive(true);
    }

    public void OnWatchClicked()
    {
        m_present.OnVideoWatchStart();
        AdvertisingManager.Instance.ShowVideo(OnVideoWatched);
    }

    /// <summary>
    /// A watched video gives the drone's prize: the "Drone" table's multiplier, times the roomies'
    /// drone perk while one is in, as the extra multiplier; the drone explodes with the supercharger text.
    /// </summary>
    void OnVideoWatched(bool watched)
    {
        if (!watched)
        {
            OnCloseClicked();
            return;
        }
        int perk = OddballManager.Instance.PerksManager.GetDroneMultiplierBonus();
        AdBoostManager.Instance.SetExtraMultiplier(m_present.Manager.DroneMultiplier * System.Math.Max(1, perk));
        m_present.ShowSuperchargerText = true;
        m_present.SetState(IVIState.Kill);
        Popup.SetActive(false);
    }

    public void OnCloseClicked()
    {
        m_present.SetState(IVIState.Leaving);
        Popup.SetActive(false);
    }
}
