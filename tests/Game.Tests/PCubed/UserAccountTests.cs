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
        static ServerTaskMachine AutoLogin()
        {
            // Linked as the game's auto login links them.
            var machine = new ServerTaskMachine();
            var getUser = new UserGetUserForAutoLoginTask();
            var auth = new UserAuthTask();
            var login = new UserLoginTask();
            var checkToken = new UserLoginCheckTokenFailureTask();
            var newLogin = new UserLoginTask();
            machine.AddServerTasks(getUser, auth, login, checkToken, newLogin);
            machine.LinkServerTask(getUser, login, null);
            machine.LinkServerTask(login, null, checkToken);
            machine.LinkServerTask(checkToken, auth, null);
            machine.LinkServerTask(auth, newLogin, null);
            return machine;
        }

        static ServerTaskMachine.Result Run(ServerTaskMachine machine, Dictionary<string, object> metaData)
        {
            ServerTaskMachine finished = null;
            machine.Begin(m => finished = m, metaData);
            Assert.True(Player.RunUntil(() => finished != null, 10));
            return finished.TaskResult;
        }

        [Fact]
        public void AutoLoginCreatesAnAnonymousUserAndSendsItsSession()
        {
            using (var h = new PCubedHarness())
            {
                var users = h.Service<UserService>();
                Assert.Equal(ServerTaskMachine.Result.Success, Run(AutoLogin(), null));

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
                Assert.Equal(ServerTaskMachine.Result.Success, Run(AutoLogin(), new Dictionary<string, object> { { "user", stored } }));
                Assert.Equal(user.PCubedID, users.CurrentUser.PCubedID);
            }
        }
    }
}
