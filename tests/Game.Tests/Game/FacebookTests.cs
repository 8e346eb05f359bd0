/*
 * Tests Facebook sign-in through the social manager against a harness server seeded with three
 * Facebook users. Connect logs out, sets the static FB.StandInToken to choose who signs in, taps
 * connect, and reads the log until an error message or the friend fetch and upload appear. The
 * current user's id, the public state service and the friend data are read from live services, so
 * each reflects the last Connect. The token and the login are static, so Dispose, which xUnit
 * calls after each test on that test's own instance, logs out and restores the token saved at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Facebook.Unity;
using GamePlayer;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using UnityEngine;
using Xunit;

namespace Game.Tests.Game
{
    public class FacebookTests : IDisposable
    {
        // Ann's Facebook friends are Bob and Cat.
        const string Seed = @"{""facebook"": [{""token"": ""fb-ann"", ""id"": ""10001"", ""name"": ""Ann"", ""friends"": [""10002"", ""10003""]},
            {""token"": ""fb-bob"", ""id"": ""10002"", ""name"": ""Bob""}, {""token"": ""fb-cat"", ""id"": ""10003"", ""name"": ""Cat""}]}";

        readonly string m_standInToken = FB.StandInToken;
        /// <summary>
        /// These hold the values passed to OnFBLoggedIn, in order, and the number of
        /// OnFriendsUpdated calls; they are filled only in tests that call Listen.
        /// </summary>
        readonly List<bool> m_loggedIn = new List<bool>();
        int m_friendsUpdated;

        public void Dispose()
        {
            FB.LogOut();
            FB.StandInToken = m_standInToken;
        }

        static OddballSocialManager Social { get { return OddballSocialManager.Instance; } }

        static long Current { get { return CoreObjectManager.ServiceManager.GetService<UserService>().CurrentUser.PCubedID; } }

        void Listen()
        {
            Social.OnFBLoggedIn += m_loggedIn.Add;
            Social.OnFriendsUpdated += () => m_friendsUpdated++;
        }

        static PublicUserStateService States { get { return CoreObjectManager.ServiceManager.GetService<PublicUserStateService>(); } }

        // Whether the signed-in user's own state reached the server since that time.
        static bool Uploaded(float since)
        {
            var state = States.GetCurrentUserState();
            // No state yet counts as not uploaded. The time compared against is the realtime clock
            // as read by the tests.
            return state != null && state.LastReadTime >= since;
        }

        // The connect tap as the stand-in's user with this token, run until its outcome: the error message, or the friends
        // fetched after the Facebook sign-in and the own state upload that a sign-in listener starts; gives the log.
        static string Connect(string token)
        {
            // Logging out first makes each call a new sign-in, so the tests can switch users
            // between calls.
            FB.LogOut();
            FB.StandInToken = token;
            float tapped = Time.realtimeSinceStartup;
            // With no OnFBLoggedIn subscriber, the wait leaves out the upload and ends once the
            // friend fetch is logged.
            return PurchaseTests.LogOf(() => Program.Run("send OddballSocialManager OnFBConnectPressed"), log => log.Contains("Message: ")
                || Regex.IsMatch(log, "PrimAuthType:facebook.*FB: FetchStates", RegexOptions.Singleline) && (Social.OnFBLoggedIn == null || Uploaded(tapped)));
        }

        [Fact]
        public void ConnectSignsInAndLoadsTheFriendsWhoseStatesParseAndTheirIcons()
        {
            using (var h = new GameHarness(true, Seed))
            {
                Listen();
                // Bob connects: his own state goes to the server; he has no friends yet, so nobody is told.
                InvestorManager.Instance.LifeTimeInvestorsEarned = 2500;
                Program.Run("send GameController set_LifeTimeResets 3");
                GameHarness.Game.AddCash(1500, true);
                Connect("fb-bob");
                long bob = Current;
                Assert.True(Social.FacebookLoggedIn);
                // Bob's sign-in reports true once, and since he has no friends the capsule list
                // stays unset.
                Assert.Equal(new[] { true }, m_loggedIn);
                Assert.Null(FriendCapsuleManager.Instance.Friends);

                // Cat's state lacks the earnings.
                Connect("fb-cat");
                long cat = Current;
                // Cat's state is replaced with one that lacks earnings, and the test waits for the
                // send to finish.
                var sent = States.SetCurrentUserState(@"{""investors"": ""7"", ""resets"": ""1""}");
                Player.RunUntil(() => sent.IsComplete, 10);

                // Cleared so that only Ann's sign-in events are compared.
                m_loggedIn.Clear();
                Connect("fb-ann");
                Assert.Equal(new[] { false, true }, m_loggedIn);
                // Only Bob is kept because Cat's state does not parse without earnings, and the
                // friends-updated event fires once.
                Assert.Equal(new[] { bob }, Social.ValidFriendPCubedID);
                Assert.Equal(new[] { bob }, FriendCapsuleManager.Instance.Friends);
                Assert.Equal(1, m_friendsUpdated);
                var friend = Social.friendsData[bob];
                // Bob's data maps investors to mutants and resets to doomsdays. His lifetime
                // earnings equal this game's, since his state was uploaded from it.
                Assert.Equal(("Bob", "10002", 2500.0, 3, GameHarness.Game.LifeTimeEarnings),
                    (friend.username, friend.facebookID, friend.mutants, friend.doomsday, friend.lifetimeEarnings));
                Assert.False(Social.friendsData.ContainsKey(cat));
                // The fetched states include the player's own, who is no friend.
                var self = CoreObjectManager.ServiceManager.GetService<UserService>().CurrentUser;
                // Handing the own user to the friend update logs the skip, and afterwards the
                // valid list holds none of the earlier friends.
                Assert.Contains("FB: skip self", PurchaseTests.LogOf(() => Social.OnPCubedFriendUpdated(new List<User> { self }), log => log.Contains("FB: skip self")));
                Assert.Empty(Social.ValidFriendPCubedID);

                var renderer = new GameObject("Capsule").AddComponent<MeshRenderer>();
                // The icon is fetched by Bob's Facebook picture path, set as the renderer's
                // texture and kept on his friend data.
                Social.DownloadFriendIconByID(bob, renderer);
                Assert.Equal("/10002/picture", renderer.material.mainTexture.name);
                Assert.Same(renderer.material.mainTexture, friend.icon);
            }
        }

        [Fact]
        public void FriendCompareShowsBothSidesForAFriendOnlyAndSharesWithTheFriendsFirstName()
        {
            using (new GameHarness(true, Seed))
            {
                InvestorManager.Instance.LifeTimeInvestorsEarned = 2500;
                Program.Run("send GameController set_LifeTimeResets 3");
                GameHarness.Game.AddCash(1500, true);
                Connect("fb-bob");
                long bob = Current;
                // Listen was not called here, so Connect may not have waited for Bob's upload; the
                // state is therefore sent explicitly and awaited.
                float sent = Time.realtimeSinceStartup;
                Program.Run("send OddballManager UpdateUserState");
                Player.RunUntil(() => Uploaded(sent), 10);
                // Ann starts from zero resets and investors but the same 1500 cash, so the two
                // sides differ only in mutants and doomsdays.
                Program.Run("send GameController set_LifeTimeResets 0");
                InvestorManager.Instance.LifeTimeInvestorsEarned = 0;
                Connect("fb-ann");

                // Opening the compare popup for the own id leaves it closed.
                Program.Run("send FriendComparePopup Open " + Current);
                Assert.Equal("> FriendComparePopup/Screen: inactive", Program.Show("FriendComparePopup/Screen"));
                Program.Run("send FriendComparePopup Open " + bob);
                // Doomsdays are shown as resets plus one (0 gives 1 and 3 gives 4), 2500 investors
                // as 3K mutants, and 1500 as 1.50K.
                Assert.Equal("> FriendComparePopup/Screen: active | YourName: Ann | YourEarnings: 1.50K | YourMutants: 0 | YourDoomsdays: 1 | "
                    + "FriendName: Bob | FriendEarnings: 1.50K | FriendMutants: 3K | FriendDoomsdays: 4 | Share: Share | Close: Close", Program.Show("FriendComparePopup/Screen"));
                Assert.Equal("/me/picture", Player.Find("FriendComparePopup/Screen/YourPicture").GetComponent<UnityEngine.UI.Image>().overrideSprite.name);

                string log = PurchaseTests.LogOf(() =>
                {
                    // The popup's share opens the share chooser, and half a second later the share
                    // destination clone is tapped. The posted text names the friend by his first
                    // name.
                    Program.Run("send FriendComparePopup Share");
                    Player.RunFor(0.5f);
                    Program.Run("send GetSocialPopup/Popup/Buttons/ShareDestination(Clone) Share");
                });
                Assert.Contains("SocialSharing: Facebook \"Bob and I both run shelters. See who is ahead!\"", log);
            }
        }

        [Fact]
        public void AFailedSignInOrFriendsFetchShowsTheErrorPopup()
        {
            using (var h = new GameHarness(true, Seed))
            {
                Listen();
                // A token that is absent from the seed fails the sign-in: the error popup opens,
                // nobody is signed in, and no sign-in event fires.
                Assert.Contains("Message: Facebook: Could not connect to Facebook.", Connect("fb-nobody"));
                Assert.True(Player.Find("PopupDialog/Screen").activeSelf);
                Assert.False(Social.FacebookLoggedIn);
                Assert.Empty(m_loggedIn);

                // With the server stopped, a friend update fails with the friends error message.
                h.Server.Stop();
                Assert.Contains("Message: Facebook: Could not load your friends.", PurchaseTests.LogOf(() => Social.OnPCubedFriendUpdated(new List<User>()), log => log.Contains("Message: ")));
            }
        }
    }
}
