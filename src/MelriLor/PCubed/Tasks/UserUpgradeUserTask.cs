namespace MelriLor.PCubed.Tasks
{
    public class UserUpgradeUserTask : UserLoginTaskBase
    {
        public UserUpgradeUserTask()
        {
        }

        protected override void DoLoginAction(Services.UserService.UserServiceCallback callback, string service, string token)
        {
            // Upgrades the logged-in anonymous user, as attach adds a service to it.
            CoreObjectManager.ServiceManager.GetService<Services.UserService>().UpgradeUser(callback, service, token);
        }
    }
}
