using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The popup that sets the player's figures beside a friend's; the share card copies its entries. It
/// opens for one of the friends with complete data that FriendCapsuleManager keeps: a tap on a friend's
/// capsule hands on the friend's PCubed id.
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

    public Popup Popup;
    public DataCompare You;
    public DataCompare Friend;

    public void Open(long friendId)
    {
        List<long> friends = FriendCapsuleManager.Instance.Friends;
        if (friends == null || !friends.Contains(friendId))
        {
            return;
        }
        OddballSocialManager social = OddballSocialManager.Instance;
        ClickerGameController game = ClickerGameController.Instance;
        Fill(You, social.UserData.username, game.LifeTimeEarnings, InvestorManager.Instance.LifeTimeInvestorsEarned, game.LifeTimeResets, social.UserData.icon);
        OddballSocialManager.FacebookFriend friend = social.friendsData[friendId];
        Fill(Friend, friend.username, friend.lifetimeEarnings, friend.mutants, friend.doomsday, friend.icon);
        Popup.OpenPopup();
    }

    /// <summary>
    /// A side's figures as the About panel shows them: doomsdays are resets plus one.
    /// </summary>
    static void Fill(DataCompare side, string name, double earnings, double mutants, int resets, Texture2D icon)
    {
        side.Name.text = name;
        ClickerHelpers.PrettyPrintDoubleWithLabel(earnings, side.lifeTimeEarnings);
        ClickerHelpers.PrettyPrintDoubleWithLabelStrippingZeros(mutants, side.lifeTimeMutants, 0);
        side.DoomsDay.text = (resets + 1).ToString("N0");
        side.ProfileImage.overrideSprite = icon != null ? Sprite.Create(icon, new Rect(0, 0, icon.width, icon.height), Vector2.zero) : null;
    }

    public void Share()
    {
        SocialShareManager.Instance.DoFriendComparerShare(You, Friend);
    }

    public void Close()
    {
        Popup.ClosePopup();
    }
}
