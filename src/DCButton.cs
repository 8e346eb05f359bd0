using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button that can call for attention: its call-to-action object shows while that is on.
/// </summary>
public class DCButton : Button
{
    public GameObject CallToAction;

    bool m_callToActionEnabled;

    public bool CallToActionEnabled
    {
        get { return m_callToActionEnabled; }
        set
        {
            m_callToActionEnabled = value;
            if (CallToAction != null)
            {
                CallToAction.SetActive(value);
            }
        }
    }
}
