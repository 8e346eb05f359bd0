/*
 * Checks user login through UserService. The AutoLogin task, run through UserServiceTests.Run,
 * creates an anonymous account and later logs a stored user back in. The second test shows an
 * account and its alias surviving a restart of both the server and the game.
 */
using System.Collections.Generic;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using MelriLor.PCubed.Tasks;
using UnityEngine;
using Xunit;

namespace Game.Tests.PCubed
{
    public class UserAccountTests
    {
        [Fact]
        public void AutoLoginCreatesAnAnonymousUserAndSendsItsSession()
        {
            using (var h = new PCubedHarness())
            {
                var users = h.Service<UserService>();
                // With no parameters, AutoLogin creates an anonymous account whose primary auth
                // type is "guid".
                Assert.Equal(ServerTaskMachine.Result.Success, UserServiceTests.Run(UserServiceTests.AutoLogin(), null).TaskResult);

                var user = users.CurrentUser;
                Assert.True(user.IsAnonymous);
                Assert.True(user.IsAuthenticated);
                Assert.Equal("guid", user.PrimaryAuthService.Type);

                // A later request carries the session: the server knows who asks.
                var renamed = h.Wait(users.ChangeCurrentUserAlias("Pat"));
                Assert.True(renamed.Success);
                Assert.Equal("Pat", users.CurrentUser.Alias);

                // The stored user logs in again without a new account.
                var stored = new User("guid", user.PrimaryAuthService.ID, user.PrimaryAuthService.Token);
                Assert.Equal(ServerTaskMachine.Result.Success, UserServiceTests.Run(UserServiceTests.AutoLogin(), new Dictionary<string, object> { { "user", stored } }).TaskResult);
                Assert.Equal(user.PCubedID, users.CurrentUser.PCubedID);
            }
        }

        [Fact]
        public void TheServerRestartedOnItsStateFileKeepsTheAccount()
        {
            using (var h = new PCubedHarness())
            {
                var user = h.LoginAnonymous();
                Assert.True(h.Wait(h.Service<UserService>().ChangeCurrentUserAlias("Pat")).Success);

                // The next start of the game, against the server started again.
                h.RestartServer();
                h.Restart();
                var login = h.Wait(h.Service<UserService>().Login(null, "guid", user.PrimaryAuthService.Token));
                Assert.True(login.Success);
                Assert.Equal((user.PCubedID, "Pat"), (login.User.PCubedID, login.User.Alias));
            }
        }
    }
}
