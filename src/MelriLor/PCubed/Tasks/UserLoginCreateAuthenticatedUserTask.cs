/*
 * A login task variant that creates a new server account from the machine's service and token
 * through UserService.CreateAuthenticatedUser; the new user is not made current.
 */
namespace MelriLor.PCubed.Tasks
{
    using MelriLor.PCubed.Services;

    public class UserLoginCreateAuthenticatedUserTask : UserLoginTaskBase
    {
        public UserLoginCreateAuthenticatedUserTask()
            :base()
        {
        }

        protected override void DoLoginAction(UserService.UserServiceCallback callback, string service, string token)
        {
            CoreObjectManager.ServiceManager.GetService<UserService>().CreateAuthenticatedUser(callback, service, token);
        }
    }
}
