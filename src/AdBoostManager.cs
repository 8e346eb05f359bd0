using UnityEngine;

/// <summary>
/// The ad boosts. Here only whether an ad was just shown, which the welcome-back greeting reads: an ad
/// sends the app to the background, and the return from it is no return from being away.
/// </summary>
public class AdBoostManager : MonoBehaviour
{
    static AdBoostManager s_instance;

    public static AdBoostManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<AdBoostManager>();
            }
            return s_instance;
        }
    }

    /// <summary>
    /// Set when an ad was shown; the next welcome-back check clears it.
    /// </summary>
    public bool ShowedAd { get; set; }
}
