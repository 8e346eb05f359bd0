using UnityEngine;

/// <summary>
/// The popup a tapped IVI drone opens: it keeps the drone it was opened for and shows its screen.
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
}
