/*
 * Copies the player's and a friend's displayed name, stats and profile picture into the share
 * view. It then builds the share message from a localized template filled with the friend's first
 * name. SocialShareManager reads FinalShareText right after Populate.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SocialShareFriendComparePopulator : MonoBehaviour
{
    public string[] SocialTextID;
    public Text YourName;
    public Text FriendName;
    public Text YourMutants;
    public Text FriendMutants;
    public Text YourCoins;
    public Text FriendCoins;
    public Text YourDoomsDay;
    public Text FriendDoomsDay;
    public Image YourIcon;
    public Image FriendIcon;
    public string FinalShareText;

    public void Populate(FriendComparePopup.DataCompare you, FriendComparePopup.DataCompare friend)
    {
        YourName.text = you.Name.text;
        YourCoins.text = you.lifeTimeEarnings.text;
        YourMutants.text = you.lifeTimeMutants.text;
        YourDoomsDay.text = you.DoomsDay.text;
        // The picture is taken from overrideSprite, and SetAllDirty makes the image redraw with
        // the new sprite.
        YourIcon.overrideSprite = you.ProfileImage.overrideSprite;
        YourIcon.SetAllDirty();

        FriendName.text = friend.Name.text;
        FriendCoins.text = friend.lifeTimeEarnings.text;
        FriendMutants.text = friend.lifeTimeMutants.text;
        FriendDoomsDay.text = friend.DoomsDay.text;
        FriendIcon.overrideSprite = friend.ProfileImage.overrideSprite;
        FriendIcon.SetAllDirty();

        // The chosen ID also serves as the fallback text, so a missing translation yields the ID
        // itself.
        string shareTextID = SocialTextID.GetRandom();
        FinalShareText = LocalizationManager.Instance.GetLocalizedText(shareTextID, shareTextID);

        // Strip the last name if there's one in there
            int spaceIndex = friend.Name.text.IndexOf(" ");
            // Everything from the first space on is dropped, so "Jane Doe" gives "Jane", and a
            // name without a space is used whole.
            string firstName = spaceIndex >= 0 ? friend.Name.text.Remove(spaceIndex) : friend.Name.text;
            // The template's {0} receives the first name; any other unescaped brace in the
            // template would make string.Format throw a FormatException.
            FinalShareText = string.Format(FinalShareText, firstName );
        gameObject.SetActive(true);
    }

    public void Clear()
    {
        gameObject.SetActive(false);
    }
}
