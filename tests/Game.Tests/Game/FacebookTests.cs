using System;
using System.Collections.Generic;
using System.IO;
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

        // The connect tap as the stand-in's user with this token; gives the log.
        static string Connect(string token)
        {
            FB.LogOut();
            FB.StandInToken = token;
            return PurchaseTests.LogOf(() => { Program.Run("send OddballSocialManager OnFBConnectPressed"); Player.RunFor(1.5f); });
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
                Assert.Equal(new[] { true }, m_loggedIn);
                Assert.Null(FriendCapsuleManager.Instance.Friends);

                // Cat's state lacks the earnings.
                Connect("fb-cat");
                long cat = Current;
                CoreObjectManager.ServiceManager.GetService<PublicUserStateService>().SetCurrentUserState(@"{""investors"": ""7"", ""resets"": ""1""}");
                Player.RunFor(0.5f);

                m_loggedIn.Clear();
                Connect("fb-ann");
                Assert.Equal(new[] { false, true }, m_loggedIn);
                Assert.Equal(new[] { bob }, Social.ValidFriendPCubedID);
                Assert.Equal(new[] { bob }, FriendCapsuleManager.Instance.Friends);
                Assert.Equal(1, m_friendsUpdated);
                var friend = Social.friendsData[bob];
                Assert.Equal(("Bob", "10002", 2500.0, 3, GameHarness.Game.LifeTimeEarnings),
                    (friend.username, friend.facebookID, friend.mutants, friend.doomsday, friend.lifetimeEarnings));
                Assert.False(Social.friendsData.ContainsKey(cat));

                var renderer = new GameObject("Capsule").AddComponent<MeshRenderer>();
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
                Program.Run("send OddballManager UpdateUserState");
                Player.RunFor(0.5f);
                Program.Run("send GameController set_LifeTimeResets 0");
                InvestorManager.Instance.LifeTimeInvestorsEarned = 0;
                Connect("fb-ann");

                Program.Run("send FriendComparePopup Open " + Current);
                Assert.Equal("> FriendComparePopup/Screen: inactive", Program.Show("FriendComparePopup/Screen"));
                Program.Run("send FriendComparePopup Open " + bob);
                Assert.Equal("> FriendComparePopup/Screen: active | YourName: Ann | YourEarnings: 1.50K | YourMutants: 0 | YourDoomsdays: 1 | "
                    + "FriendName: Bob | FriendEarnings: 1.50K | FriendMutants: 3K | FriendDoomsdays: 4 | Share: Share | Close: Close", Program.Show("FriendComparePopup/Screen"));
                Assert.Equal("/me/picture", Player.Find("FriendComparePopup/Screen/YourPicture").GetComponent<UnityEngine.UI.Image>().overrideSprite.name);

                string log = PurchaseTests.LogOf(() =>
                {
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
                Assert.Contains("Message: Facebook: Could not connect to Facebook.", Connect("fb-nobody"));
                Assert.True(Player.Find("PopupDialog/Screen").activeSelf);
                Assert.False(Social.FacebookLoggedIn);
                Assert.Empty(m_loggedIn);

                h.Server.Stop();
                var old = Console.Out;
                var log = new StringWriter();
                Console.SetOut(log);
                try { Social.OnPCubedFriendUpdated(new List<User>()); Player.RunUntil(() => log.ToString().Contains("Message: "), 5); }
                finally { Console.SetOut(old); }
                Assert.Contains("Message: Facebook: Could not load your friends.", log.ToString());
            }
        }
    }
}
