namespace MelriLor.PCubed.Tasks
{
    using System;

    /// <summary>
    /// A UserAuthTask that tells the caller whether the authentication succeeded when it ends.
    /// </summary>
    public class UserAuthTaskWithCallback : UserAuthTask
    {
        private Action<bool> m_onUserAuthFinished;

        public UserAuthTaskWithCallback(Action<bool> onUserAuthFinished)
        {
            m_onUserAuthFinished = onUserAuthFinished;
        }

        public override void Finish(ServerTaskMachine machine)
        {
            bool success = CurrentState == State.Success;
            base.Finish(machine);
            if (m_onUserAuthFinished != null)
            {
                m_onUserAuthFinished(success);
            }
        }
    }
}
