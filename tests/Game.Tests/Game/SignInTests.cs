using System;
using System.Collections.Generic;
using Facebook.Unity;
using MelriLor.Core;
using MelriLor.Notifications;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using UnityEngine;
using Xunit;

namespace Game.Tests.Game
{
    public class SignInTests : IDisposable
    {
        // Facebook accounts the server accepts.
        const string Seed = @"{""facebook"": [{""token"": ""fb-ann"", ""id"": ""10001"", ""name"": ""Ann""}]}";

        readonly string m_standInToken = FB.StandInToken;

        public void Dispose()
        {
            FB.LogOut();
            FB.StandInToken = m_standInToken;
        }

        static User Current { get { return CoreObjectManager.ServiceManager.GetService<UserService>().CurrentUser; } }

        static User LoggedIn()
        {
            Assert.True(Player.RunUntil(() => Current != null, 5), "nobody logged in");
            return Current;
        }

        // Facebook sign-in as the stand-in's user with this token (null: the player cancels it).
        static bool SignInWithFacebook(string token)
        {
            FB.LogOut();
            FB.StandInToken = token;
            bool? result = null;
            TIRPCubedManager.Instance.LoginToPCubedWithFacebook(ok => result = ok);
            Assert.True(Player.RunUntil(() => result != null, 5), "the sign-in did not end");
            return result.Value;
        }

        // The next start with the server down (the login fails, nobody is logged in), then the server back.
        static void StartOffline(GameHarness h)
        {
            int port = h.Server.Port;
            h.Server.Stop();
            h.Start();
            Assert.Null(Current);
            h.Server.Start(port);
        }

        [Fact]
        public void FacebookSignInUpgradesTheAnonymousUserWhomTheNextStartLogsIn()
        {
            using (var h = new GameHarness(true, Seed))
            {
                long id = LoggedIn().PCubedID;
                Assert.True(SignInWithFacebook("fb-ann"));
                Assert.Equal((id, "facebook"), (Current.PCubedID, Current.PrimaryAuthService.Type));

                h.Start();
                Assert.Equal((id, "facebook"), (LoggedIn().PCubedID, Current.PrimaryAuthService.Type));
            }
        }

        [Fact]
        public void AfterAFailedFacebookSignInTheAnonymousUserIsLoggedIn()
        {
            using (var h = new GameHarness(true, Seed))
            {
                long id = LoggedIn().PCubedID;
                // A token the server does not accept: the logged-in anonymous user is kept.
                Assert.False(SignInWithFacebook("fb-unknown"));
                Assert.Equal((id, true), (Current.PCubedID, Current.IsAnonymous));

                // Upgraded, then a cancelled sign-in: logged out, and in again with the cached anonymous token.
                Assert.True(SignInWithFacebook("fb-ann"));
                Assert.False(SignInWithFacebook(null));
                Assert.Equal(id, LoggedIn().PCubedID);
            }
        }

        [Fact]
        public void AFailedAutoLoginKeepsTheStoredUserWhomAFailedFacebookSignInLogsInAgain()
        {
            using (var h = new GameHarness(true, Seed))
            {
                long id = LoggedIn().PCubedID;
                StartOffline(h);
                // The failed login rewrote the stored user with its PCubed id, which the next start reads.
                StartOffline(h);
                Assert.Equal(id, TIRPCubedManager.Instance.PCubedID);
                Assert.False(SignInWithFacebook(null));
                Assert.Equal((id, true), (LoggedIn().PCubedID, Current.IsAnonymous));
            }
        }

        [Fact]
        public void WithNobodyLoggedInFacebookSignInCreatesAUserWhoseFailedSignInClearsTheCredentials()
        {
            using (var h = new GameHarness(true, Seed))
            {
                long anonymous = LoggedIn().PCubedID;
                StartOffline(h);
                Assert.True(SignInWithFacebook("fb-ann"));
                long facebook = Current.PCubedID;
                Assert.NotEqual(anonymous, facebook);
                Assert.False(Current.IsAnonymous);

                // No guid and no cached anonymous token: the credentials go and a new anonymous user is made.
                Assert.False(SignInWithFacebook(null));
                Assert.True(LoggedIn().IsAnonymous);
                Assert.DoesNotContain(Current.PCubedID, new[] { anonymous, facebook });
            }
        }

        [Fact]
        public void TheDeviceAndItsPushTokenReachTheServer()
        {
            using (var h = new GameHarness(true))
            {
                long id = LoggedIn().PCubedID;
                TIRPCubedManager.Instance.RegisterForPushNotifications();
                Assert.True(Player.RunUntil(() => h.Server.Device(id, Parameters.UDID)?.GetValueOrDefault("push_token") is string token &&
                    token == PushNotifications.Instance.PushToken, 5));
            }
        }
    }
}
