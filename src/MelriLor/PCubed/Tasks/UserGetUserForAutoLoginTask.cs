/*
 * Ensures the machine has a user to log in with. It uses a "user" already in MachineMetaData, or
 * else asks UserService to create an anonymous one. Finish writes the user, together with the type
 * and token of its primary auth, back into the metadata for a following login task. It also
 * records the create request's status in RelevantRequestStatus.
 */
namespace MelriLor.PCubed.Tasks
{
    using System;
    using MelriLor.PCubed.Services;

    public class UserGetUserForAutoLoginTask : ServerTask
    {
        private User m_storedUser = null;
        private RequestStatus m_requestStatus;

        public UserGetUserForAutoLoginTask()
            :base()
        {
        }

        public override void Start(ServerTaskMachine machine)
        {
            base.Start(machine);

            if(machine.MachineMetaData.TryGetTypedValue("user", out m_storedUser) && m_storedUser != null)
            {
                // We are good to login.
                CurrentState = State.Success;
            }
            else
            {
                UserService service = CoreObjectManager.ServiceManager.GetService<UserService>();
                service.CreateAnonymousUser(this.OnAnonymousUserCreated);
            }
        }

        public override void Finish(ServerTaskMachine machine)
        {
            base.Finish(machine);
            // When a stored user was found, no request ran, so this writes a null status.
            machine.RelevantRequestStatus = m_requestStatus;
            
            if (m_storedUser != null)
            {
                machine.MachineMetaData["user"] = m_storedUser;
                machine.MachineMetaData["service"] = m_storedUser.PrimaryAuthService.Type;
                machine.MachineMetaData["token"] = m_storedUser.PrimaryAuthService.Token;
            }
        }

        /// <summary>
        /// In the create path, the task's outcome is decided here; the machine moves on only after
        /// this sets the state.
        /// </summary>
        private void OnAnonymousUserCreated(bool success, User newUser, RequestStatus error)
        {
            if (success)
            {
                m_storedUser = newUser;
            }
            m_requestStatus = error;
            CurrentState = success ? State.Success : State.Failure;
        }
    }
}
