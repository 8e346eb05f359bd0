using UnityEngine;

/// <summary>
/// Stand-in for the app store's rating page (an outside service): asking to rate the game is only
/// logged.
/// </summary>
public class RateGamePopup : SingletonInstance<RateGamePopup>
{
    public void DoRateGame()
    {
        Debug.Log("RateGame: rate the game");
    }
}
