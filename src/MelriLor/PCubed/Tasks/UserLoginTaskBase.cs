/*
 * Shared flow for tasks that send a service and token to UserService. Start reads "token" and
 * "service" from MachineMetaData and calls the subclass's DoLoginAction, or fails at once if
 * either is missing or empty. OnCompleted sets the state from the reply. Finish then writes the
 * request status and any resulting user back to the machine.
 */
namespace MelriLor.PCubed.Tasks
{
    using MelriLor.PCubed;
    using MelriLor.PCubed.Services;

    public abstract class UserLoginTaskBase : ServerTask
    {
        protected User m_targetUser = null;
        protected RequestStatus m_requestStatus;

        protected abstract void DoLoginAction(UserService.UserServiceCallback callback, string service, string token);
        protected string m_service = string.Empty;

        protected UserLoginTaskBase()
            :base()
        {
        }

        public override void Start(ServerTaskMachine machine)
        {
            base.Start(machine);

            string token = string.Empty;

            machine.MachineMetaData.TryGetTypedValue("token", out token);
            machine.MachineMetaData.TryGetTypedValue("service", out m_service);

            if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(m_service))
            {
                this.DoLoginAction(this.OnCompleted, m_service, token);
            }
            else
            {
                this.CurrentState = State.Failure;
            }
        }

        public override void Finish(ServerTaskMachine machine)
        {
            base.Finish(machine);
            // Only a failed reply sets m_requestStatus, so after a success this writes null, which
            // a later token-failure check treats as no error.
            machine.RelevantRequestStatus = m_requestStatus;
            
            if(m_targetUser != null)
            {
                machine.MachineMetaData["user"] = m_targetUser;
            }
        }

        protected void OnCompleted(bool success, User user, RequestStatus error)
        {
            if (success)
            {
                this.CurrentState = State.Success;
                m_targetUser = user;
            }
            else
            {
                m_requestStatus = error;
                this.CurrentState = State.Failure;
            }
        }
    }
}
