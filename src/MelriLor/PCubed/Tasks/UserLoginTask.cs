/*
 * A login task variant that logs in through UserService.Login, using the service and token from
 * the machine's metadata.
 */
namespace MelriLor.PCubed.Tasks
{
    using MelriLor.PCubed.Services;

    public class UserLoginTask : UserLoginTaskBase
    {
        public UserLoginTask()
        {
        }

        protected override void DoLoginAction(UserService.UserServiceCallback callback, string service, string token)
        {
            CoreObjectManager.ServiceManager.GetService<UserService>().Login(callback, service, token);
        }
    }
}
