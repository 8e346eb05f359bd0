using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The popup that sets the player's figures beside a friend's; the share card copies its entries.
/// </summary>
public class FriendComparePopup : MonoBehaviour
{
    /// <summary>
    /// One side of the comparison: the labels and profile picture it shows.
    /// </summary>
    [System.Serializable]
    public class DataCompare
    {
        public Text Name;
        public Text lifeTimeEarnings;
        public Text lifeTimeMutants;
        public Text DoomsDay;
        public Image ProfileImage;
    }
}
