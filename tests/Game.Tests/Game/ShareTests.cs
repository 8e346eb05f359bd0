/*
 * Tests social sharing through cards staged in the SocialShare zone (roomie, doomsday and
 * friend-compare). A share stages a card, takes a screenshot after a short wait, then opens
 * GetSocialPopup with its destinations. Tapping a destination logs the share event, any
 * call-to-action and what would be posted. Commands go through Program.Run and Program.Show, which
 * address scene objects by path. Log wraps PurchaseTests.LogOf so each assertion reads only its
 * own step's output, and Shared builds the expected line for a post from its text and picture.
 */
using System;
using GamePlayer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Game
{
    public class ShareTests
    {
        /// <summary>
        /// Tap sends Share to the cloned destination button, and each use here logs a facebook
        /// share; Zone prefixes the card paths.
        /// </summary>
        const string Tap = "send GetSocialPopup/Popup/Buttons/ShareDestination(Clone) Share", Zone = "SocialShare/ShareZone/";

        static bool Active(string path) { return Player.Find(path).activeInHierarchy; }

        static Image Picture(string path) { return Player.Find(path).GetComponent<Image>(); }

        // Runs half a second (the screenshot's wait), then the lines, giving the log.
        static string Log(params string[] lines)
        {
            // The half second lets the screenshot wait finish before the lines run, so their
            // output lands in the captured log.
            return PurchaseTests.LogOf(() => { Player.RunFor(0.5f); Array.ForEach(lines, Program.Run); });
        }

        static string Shared(string text, string picture)
        {
            // Both networks get the same text; the picture part is a size, optionally followed by
            // a sprite name.
            return string.Format("Facebook \"{0}\", Twitter \"{0}\", link http://127.0.0.1:9/share?app=clicker-android, picture {1}", text, picture);
        }

        [Fact]
        public void RoomieShareFillsTheCardOffersEachDestinationSharesTheShotAndAnInviteItsPictureUntilClosed()
        {
            using (new GameHarness(false))
            {
                Program.Run("send SocialShare DoNewRoomieShare 1");
                Assert.Equal("> " + Zone + "Roomie: active | Name: Nappy | Description: Finds more coins. | Environment: The Shelter", Program.Show(Zone + "Roomie"));
                Assert.Equal("Nappy", Picture(Zone + "Roomie/RoomieIcon").overrideSprite.name);
                // While the card is captured, the input blocker and the flash are up.
                Assert.True(Active("UI/InputBlocker") && Active("SocialShare/Flash"));

                // After the wait the popup lists three destinations plus Close, and the card,
                // blocker and flash are hidden again.
                Player.RunFor(0.5f);
                Assert.Equal("> GetSocialPopup/Popup: active | Text: Facebook | Text: Twitter | Text: NativeShare | Close: Close", Program.Show("GetSocialPopup/Popup"));
                Assert.False(Active(Zone + "Roomie") || Active("UI/InputBlocker") || Active("SocialShare/Flash"));
                string log = Log(Tap);
                Assert.Contains("social share NEW_ROOMIE to facebook", log);
                // A roomie share logs a call-to-action, while the invite share below must log
                // none.
                Assert.Contains("CTA False (Share Roomie, Social, Share)", log);
                Assert.Contains(Shared("Meet Nappy, the new roomie in my shelter!", "540x960"), log);

                log = Log("send SocialShare DoInviteShare", Tap);
                Assert.Contains("social share FRIEND_INVITE to facebook", log);
                Assert.DoesNotContain("CTA", log);
                // The invite posts a fixed 1200x630 image instead of the 540x960 shot, and the
                // blocker stays up until ClosePopup.
                Assert.Contains(Shared("Come and run a shelter with me!", "1200x630 GetSocialInviteImage"), log);
                Assert.True(Active("UI/InputBlocker"));
                Log("send GetSocialPopup ClosePopup");
                Assert.False(Active("GetSocialPopup/Popup") || Active("UI/InputBlocker"));
            }
        }

        [Fact]
        public void DoomsdayPanelCountsDoomsdaysAndMutantsEmptyLayersHideAndARotatedShotIsLandscape()
        {
            using (new GameHarness(false))
            {
                // Four lifetime resets are shown as Doomsday #5, and 2,000,000 investors as 2M
                // Mutants.
                Program.Run("send GameController set_LifeTimeResets 4");
                InvestorManager.Instance.LifeTimeInvestorsEarned = 2000000;
                // The share data is built in code with one text key and only the apocalypse layer
                // sprite; the card then shows Environment and hides ApocalypseBehind.
                var data = ScriptableObject.CreateInstance<SocialShareData>();
                data.SocialText = new[] { "Social_Meltdown" };
                data.ApocalypseLayer = Resources.Load<Sprite>("Meltdown");
                var panel = Player.Find("DoomsdayScreen/SharePanel");
                panel.SetActive(true);
                panel.GetComponent<SocialSharePanel>().Populate(new ApocalypseDataManager.ApocalypseData { LoadedShareData = data });
                const string counts = ": active | Doomsdays: Doomsday #5 | Mutants: 2M Mutants!";
                Assert.Equal("> DoomsdayScreen/SharePanel" + counts, Program.Show("DoomsdayScreen/SharePanel"));

                // With Rotate2Landscape the captured picture is 960x540 instead of the portrait
                // 540x960.
                SocialShareManager.Instance.Rotate2Landscape = true;
                Program.Run("send DoomsdayScreen/SharePanel Share");
                // Sharing hides the panel and fills the doomsday card with the same counts string
                // the panel showed.
                Assert.False(panel.activeSelf);
                Assert.Equal("> " + Zone + "Doomsday" + counts, Program.Show(Zone + "Doomsday"));
                Assert.True(Picture(Zone + "Doomsday/Environment").enabled);
                Assert.False(Picture(Zone + "Doomsday/ApocalypseBehind").enabled);
                string log = Log(Tap);
                Assert.Contains("social share DOOMSDAY to facebook", log);
                // The code's own fallback text (it names the game) and the rotated picture.
                Assert.Contains("SocialSharing: Facebook \"I just caused an atomic meltdown in ", log);
                Assert.Contains("picture 960x540", log);
            }
        }

        static FriendComparePopup.DataCompare Side(string name)
        {
            // Each label is a new Text on its own GameObject; only its text is read by the card.
            Func<string, Text> label = text => { var t = new GameObject().AddComponent<Text>(); t.text = text; return t; };
            // Mutants come from the name's length, so the sides differ: 2M for Me and 7M for Ann
            // Lee.
            return new FriendComparePopup.DataCompare { Name = label(name), lifeTimeEarnings = label("5K"), lifeTimeMutants = label(name.Length + "M"),
                DoomsDay = label("3"), ProfileImage = new GameObject().AddComponent<Image>() };
        }

        [Fact]
        public void FriendCompareCardCopiesBothSidesAndTheTextGivesTheFriendsFirstName()
        {
            using (new GameHarness(false))
            {
                SocialShareManager.Instance.DoFriendComparerShare(Side("Me"), Side("Ann Lee"));
                Assert.Equal("> " + Zone + "Friend: active | YourName: Me | YourCoins: 5K | YourMutants: 2M | YourDoomsDay: 3 | FriendName: Ann Lee | FriendCoins: 5K | FriendMutants: 7M | FriendDoomsDay: 3",
                    Program.Show(Zone + "Friend"));
                string log = Log(Tap);
                Assert.Contains("social share FRIEND_COMPARE to facebook", log);
                // Only the friend's first name, Ann, goes into the post text.
                Assert.Contains(Shared("Ann and I both run shelters. See who is ahead!", "540x960"), log);
            }
        }
    }
}
