using UnityEngine;

/// <summary>
/// The game's analytics reports; the analytics service is outside, so each report goes to the log.
/// </summary>
public class ClickerAnalytics : MonoBehaviour
{
    static ClickerAnalytics s_instance;

    public static ClickerAnalytics Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<ClickerAnalytics>();
            }
            return s_instance;
        }
    }

    public void ReportCTAEvent(bool cta, string adNetwork, string section, string type)
    {
        Debug.Log(string.Format("Analytics: CTA {0} ({1}, {2}, {3})", cta, adNetwork, section, type));
    }

    public void RecordWheelSpin()
    {
        Debug.Log("Analytics: wheel spin");
    }

    public void ReportIVIComplete()
    {
        Debug.Log("Analytics: IVI complete");
    }

    public void ReportCurrencyGained(int amount, string source, string currency)
    {
        Debug.Log(string.Format("Analytics: {0} {1} gained from {2}", amount, currency, source));
    }
}
