using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game screen's controls: the bottom bar's toggle buttons, the input blocker that popups raise
/// while they run, and the stores it opens.
/// </summary>
public class ClickerUIController : MonoBehaviour
{
    [Serializable]
    public class ToggleButton
    {
        public Toggle Button;
    }

    public ToggleButton[] Buttons = new ToggleButton[0];
    public GameObject InputBlocker;

    int m_blocks;

    public bool InputBlocked { get { return m_blocks > 0; } }

    /// <summary>
    /// Blocks taps until each block is lifted by an UnblockInput.
    /// </summary>
    public void BlockInput()
    {
        m_blocks++;
        RefreshBlocker();
    }

    public void UnblockInput()
    {
        m_blocks = Math.Max(0, m_blocks - 1);
        RefreshBlocker();
    }

    void RefreshBlocker()
    {
        if (InputBlocker != null)
        {
            InputBlocker.SetActive(InputBlocked);
        }
    }

    public void OpenBoostsStore()
    {
        OpenPopup("BoostsStore");
    }

    public void OpenIAPStore()
    {
        OpenPopup("IAPStore");
    }

    static void OpenPopup(string name)
    {
        var popup = PopupManager.Instance != null ? PopupManager.Instance.Get(name) : null;
        if (popup != null)
        {
            popup.OpenPopup();
        }
    }
}
