using UnityEngine;

/// <summary>
/// The game's analytics reports; the analytics service is outside, so each report goes to the log.
/// </summary>
public class ClickerAnalytics : MelriLor.Core.Singleton<ClickerAnalytics>
{
    public void ReportCTAEvent(bool cta, string adNetwork, string section, string type)
    {
        Debug.Log(string.Format("Analytics: CTA {0} ({1}, {2}, {3})", cta, adNetwork, section, type));
    }

    public void ReportSocialShare(string destination, string type)
    {
        Debug.Log(string.Format("Analytics: social share {0} to {1}", type, destination));
    }

    public void RecordWheelSpin()
    {
        Debug.Log("Analytics: wheel spin");
    }

    public void ReportIVIComplete()
    {
        Debug.Log("Analytics: IVI complete");
    }

    /// <summary>
    /// A gold shop purchase, by the item's 1-based place in the shop list.
    /// </summary>
    public void ReportGoldShopPurchase(int index)
    {
        Debug.Log("Analytics: gold shop purchase " + index);
    }

    public void ReportCurrencyGained(int amount, string source, string currency)
    {
        Debug.Log(string.Format("Analytics: {0} {1} gained from {2}", amount, currency, source));
    }
}
