/*
 * A login task variant that sends the machine's service and token to UserService.AttachService,
 * which links that auth method to the current user.
 */
namespace MelriLor.PCubed.Tasks
{
    public class UserAttachServiceTask : UserLoginTaskBase
    {
        public UserAttachServiceTask()
        {
        }

        protected override void DoLoginAction(Services.UserService.UserServiceCallback callback, string service, string token)
        {
            CoreObjectManager.ServiceManager.GetService<Services.UserService>().AttachService(callback, service, token);
        }
    }
}
