using UnityEngine;

/// <summary>
/// The doomsday screen, which holds the share panel.
/// </summary>
public class DoomsdayScreenController : MonoBehaviour
{
    public GameObject SharePanel;

    public void CloseSharePanel()
    {
        SharePanel.SetActive(false);
    }
}
