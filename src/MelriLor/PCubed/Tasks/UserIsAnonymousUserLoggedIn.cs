/*
 * A branching check, decided entirely within Start: it succeeds only when UserService has an
 * authenticated current user who is anonymous, and fails otherwise.
 */
namespace MelriLor.PCubed.Tasks
{
    using MelriLor.PCubed.Services;

    public class UserIsAnonymousUserLoggedIn : ServerTask
    {
        public UserIsAnonymousUserLoggedIn()
        {
        }

        public override void Start(ServerTaskMachine machine)
        {
            base.Start(machine);
            UserService service = CoreObjectManager.ServiceManager.GetService<UserService>();
            bool isAnonymous = service.IsCurrentUserAuthenticated && service.CurrentUser.IsAnonymous;
            CurrentState = isAnonymous ? State.Success : State.Failure;
        }
    }
}
