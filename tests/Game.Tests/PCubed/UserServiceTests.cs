/*
 * Tests the user sign-in flows by building ServerTaskMachine chains linked as the manager links
 * them, running them against a PCubedHarness server seeded with three Facebook accounts, and
 * checking the current user that results. FacebookGives sets the token FB hands out, so each
 * sign-in in a test can act as a different account. Dispose puts back the token captured when the
 * instance was built, so later tests do not see it. Run starts a machine with its metadata, pumps
 * frames until the completion callback fires, and returns the finished machine so its result and
 * request status can be checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using MelriLor.Core;
using MelriLor.Notifications;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using MelriLor.PCubed.Tasks;
using UnityEngine;
using Xunit;
using Result = MelriLor.PCubed.Tasks.ServerTaskMachine.Result;

namespace Game.Tests.PCubed
{
    public class UserServiceTests : IDisposable
    {
        /// <summary>
        /// Seed for the harness server: Ann (10001) lists Bob (10002) as a friend, and the third
        /// account has a token and an id but no name.
        /// </summary>
        const string Seed = @"{""facebook"": [{""token"": ""fb-ann"", ""id"": ""10001"", ""name"": ""Ann"", ""friends"": [""10002""]},
            {""token"": ""fb-bob"", ""id"": ""10002"", ""name"": ""Bob""}, {""token"": ""fb-cat"", ""id"": ""10003""}]}";

        /// <summary>
        /// Captured once for each test, since xUnit builds a new instance for every test, and
        /// restored by Dispose.
        /// </summary>
        readonly string m_savedToken = FB.StandInToken;

        public void Dispose() => FacebookGives(m_savedToken);

        static void FacebookGives(string token)
        {
            // Logs out before the token is set, so the next auth task starts with no FB session
            // and this token as the one handed out.
            FB.LogOut();
            FB.StandInToken = token;
        }

        /// <summary>
        /// Metadata the machines are started with, naming facebook under the "service" key.
        /// </summary>
        static Dictionary<string, object> Facebook() => new Dictionary<string, object> { { "service", "facebook" } };

        /// <summary>
        /// Each LinkServerTask gives the task to run next on success, then on failure. Auth leads
        /// to login. A failed login asks whether an anonymous user is logged in, and then either
        /// upgrades that user or creates an authenticated user and logs it in. A failed auth has no
        /// next task, so the machine fails there.
        /// </summary>
        static ServerTaskMachine SignInWith()
        {
            // As TIRPCubedManager.CreateSignInWith links them, with a plain UserAuthTask.
            ServerTask auth = new UserAuthTask(), login = new UserLoginTask(), isAnon = new UserIsAnonymousUserLoggedIn(),
                upgrade = new UserUpgradeUserTask(), create = new UserLoginCreateAuthenticatedUserTask(), newLogin = new UserLoginTask();
            var m = new ServerTaskMachine();
            m.AddServerTasks(auth, login, isAnon, upgrade, create, newLogin);
            m.LinkServerTask(auth, login, null);
            m.LinkServerTask(login, null, isAnon);
            m.LinkServerTask(isAnon, upgrade, create);
            m.LinkServerTask(create, newLogin, null);
            return m;
        }

        /// <summary>
        /// Logs in with the stored user from the metadata. If that login fails, the token failure
        /// check runs, and on success it re-authenticates with the service and logs in with the new
        /// token. Nothing follows a failed check or a failed getUser.
        /// </summary>
        internal static ServerTaskMachine AutoLogin()
        {
            // As TIRPCubedManager.CreateAutoLogin links them.
            ServerTask getUser = new UserGetUserForAutoLoginTask(), auth = new UserAuthTask(), login = new UserLoginTask(),
                checkToken = new UserLoginCheckTokenFailureTask(), newLogin = new UserLoginTask();
            var m = new ServerTaskMachine();
            m.AddServerTasks(getUser, auth, login, checkToken, newLogin);
            m.LinkServerTask(getUser, login, null);
            m.LinkServerTask(login, null, checkToken);
            m.LinkServerTask(checkToken, auth, null);
            m.LinkServerTask(auth, newLogin, null);
            return m;
        }

        /// <summary>
        /// RunUntil runs engine frames until the callback has fired, with 10 as its limit. The
        /// assert fails the test if the machine never finishes.
        /// </summary>
        internal static ServerTaskMachine Run(ServerTaskMachine machine, Dictionary<string, object> metaData)
        {
            ServerTaskMachine finished = null;
            machine.Begin(m => finished = m, metaData);
            Assert.True(Player.RunUntil(() => finished != null, 10));
            return finished;
        }

        [Fact]
        public void FacebookSignInUpgradesTheAnonymousUserElseCreatesAUser()
        {
            // Ann signs in while an anonymous user is logged in, so the upgrade path runs: the
            // PCubedID stays the same, facebook becomes the primary service and the guid service
            // is kept.
            using (var h = new PCubedHarness(Seed))
            {
                var users = h.Service<UserService>();
                var anon = h.LoginAnonymous();
                FacebookGives("fb-ann");
                Assert.Equal(Result.Success, Run(SignInWith(), Facebook()).TaskResult);
                var ann = users.CurrentUser;
                Assert.Equal((anon.PCubedID, "facebook", true), (ann.PCubedID, ann.PrimaryAuthService.Type, ann.IsAuthenticated));
                Assert.True(ann.HasAuthService("guid"));

                // No anonymous user logged in (Ann is not): a new user is made and logged in.
                FacebookGives("fb-bob");
                Assert.Equal(Result.Success, Run(SignInWith(), Facebook()).TaskResult);
                var bob = users.CurrentUser;
                // Bob gets a new PCubedID and takes his alias from the name in the seed.
                Assert.NotEqual(ann.PCubedID, bob.PCubedID);
                Assert.Equal(("Bob", "facebook", true), (bob.Alias, bob.PrimaryAuthService.Type, bob.IsAuthenticated));
            }
        }

        [Fact]
        public void AttachAddsFacebookToTheLoggedInUser()
        {
            // Attaching facebook keeps the anonymous user's PCubedID and leaves guid as its
            // primary service.
            using (var h = new PCubedHarness(Seed))
            {
                var users = h.Service<UserService>();
                var anon = h.LoginAnonymous();
                FacebookGives("fb-cat");
                var machine = new ServerTaskMachine();
                machine.AddLinearSuccessServerTasks(new UserAuthTask(), new UserAttachServiceTask());
                Assert.Equal(Result.Success, Run(machine, Facebook()).TaskResult);
                Assert.Equal((anon.PCubedID, "guid"), (users.CurrentUser.PCubedID, users.CurrentUser.PrimaryAuthService.Type));
                Assert.True(users.CurrentUser.HasAuthService("facebook"));
            }
        }

        [Fact]
        public void AutoLoginWithAnInvalidFacebookTokenSignsInToFacebookAgain()
        {
            using (var h = new PCubedHarness(Seed))
            {
                var users = h.Service<UserService>();
                // Ann's account must exist on the server before the auto login can find her again.
                var ann = h.Wait(users.CreateAuthenticatedUser(null, "facebook", "fb-ann")).User;
                FacebookGives("fb-ann");
                // The stored "expired" token makes the first login fail. The machine then
                // re-authenticates with FB, which hands out fb-ann, and logs in as the same user.
                var machine = Run(AutoLogin(), new Dictionary<string, object> { { "user", new User("facebook", "10001", "expired") } });
                Assert.Equal(Result.Success, machine.TaskResult);
                Assert.Equal(ann.PCubedID, users.CurrentUser.PCubedID);
            }
        }

        [Fact]
        public void SignInFailsWhenFacebookOrTheServerRefuses()
        {
            using (var h = new PCubedHarness(Seed))
            {
                var users = h.Service<UserService>();
                // With no token from FB the auth task fails, and the machine ends with no request
                // made.
                FacebookGives(null);
                Assert.Equal(Result.Failure, Run(SignInWith(), Facebook()).TaskResult);

                // Facebook signs in, but the server takes neither the login nor the new account.
                FacebookGives("fb-unknown");
                var machine = Run(SignInWith(), Facebook());
                Assert.Equal(Result.Failure, machine.TaskResult);
                // fb-unknown is not in the seed, so both the login and the account creation are
                // refused, and the status records InvalidFacebookToken.
                Assert.Equal(Error.InvalidFacebookToken, machine.RelevantRequestStatus.PCubedError);

                // A wrong guid token: the machine fails with UserNotFound.
                machine = Run(AutoLogin(), new Dictionary<string, object> { { "user", new User("guid", "g", "wrong") } });
                Assert.Equal(Result.Failure, machine.TaskResult);
                Assert.Equal(Error.UserNotFound, machine.RelevantRequestStatus.PCubedError);
                // The failed auto login leaves no current user.
                Assert.Null(users.CurrentUser);
                // An empty stored token: the login fails before any request, so there is no status to check.
                Assert.Equal(Result.Failure, Run(AutoLogin(), new Dictionary<string, object> { { "user", new User("guid", "g", "") } }).TaskResult);
            }
        }

        [Fact]
        public void AliasKeepsTheServersAnswerAndLoginBringsFriends()
        {
            // Bob is created first so he exists when Ann, who lists him as a friend, logs in.
            // FriendsUpdated is subscribed before the login so the list it raises is caught.
            using (var h = new PCubedHarness(Seed))
            {
                var users = h.Service<UserService>();
                var bob = h.Wait(users.CreateAuthenticatedUser(null, "facebook", "fb-bob")).User;
                h.Wait(users.CreateAuthenticatedUser(null, "facebook", "fb-ann"));
                List<User> friends = null;
                users.FriendsUpdated += f => friends = f;
                Assert.True(h.Wait(users.Login(null, "facebook", "fb-ann")).Success);
                // The friends list arrives after the login completes, so frames run until the
                // event has fired.
                Assert.True(Player.RunUntil(() => friends != null, 10));
                Assert.Equal(new[] { bob.PCubedID }, friends.Select(f => f.PCubedID));

                // The server's answer is what is kept: the padded alias comes back trimmed as
                // Annie. An alias of only spaces is refused and leaves Annie in place.
                Assert.True(h.Wait(users.ChangeCurrentUserAlias("  Annie\n")).Success);
                Assert.Equal("Annie", users.CurrentUser.Alias);
                Assert.False(h.Wait(users.ChangeCurrentUserAlias("   ")).Success);
                Assert.Equal("Annie", users.CurrentUser.Alias);
            }
        }

        [Fact]
        public void AuthenticatedLoginRegistersTheDeviceThenItsPushToken()
        {
            // No seed is needed, because an anonymous login is enough for the device to be
            // registered under the user and the local UDID.
            using (var h = new PCubedHarness())
            {
                var user = h.LoginAnonymous();
                string udid = Parameters.UDID;
                Assert.True(Player.RunUntil(() => h.Server.Device(user.PCubedID, udid) != null, 10));

                // The push token goes up after the device exists, and frames run until the
                // server's device record holds it under push_token.
                PushNotifications.Instance.RegisterDevice();
                string token = PushNotifications.Instance.PushToken;
                Assert.True(Player.RunUntil(() => token.Equals(h.Server.Device(user.PCubedID, udid).GetValueOrDefault("push_token")), 10));

                h.Service<UserService>().Logout(); // sends nothing, throws nothing
            }
        }
    }
}
