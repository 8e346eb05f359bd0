namespace MelriLor.PCubed.Tasks
{
    using System;
    using System.Linq;
    using MelriLor.PCubed.AppIntegration;

    public class UserAuthTask : ServerTask
    {
        private User m_targetUser = null;
        private string m_service = string.Empty;

        private string m_token = string.Empty;

        public UserAuthTask()
        {
        }

        public override void Start(ServerTaskMachine machine)
        {
            base.Start(machine);

            // Either key may be missing; the out values then fall back to their defaults.
            machine.MachineMetaData.TryGetTypedValue("user", out m_targetUser);
            machine.MachineMetaData.TryGetTypedValue("service", out m_service);

            // If there is a display target user and service is not set, set it as the users's first auth
            if (m_targetUser != null && string.IsNullOrEmpty(m_service))
            {
                m_service = m_targetUser.PrimaryAuthService.Type;
                machine.MachineMetaData["service"] = m_service;
            }
            
            // Check out the authentication service
            AuthServiceHandler authService = AuthServiceManager.Instance.GetAuthService(m_service);

            if (authService == null)
            {
                // No installed authentication service for the target user.
                this.CurrentState = State.Failure;
                return;
            }

            // The result comes through OnAuthenticated, perhaps in a later frame; the task stays
            // Active until then.
            authService.AuthenticateUser(true, this.OnAuthenticated);
        }

        public override void Finish(ServerTaskMachine machine)
        {
            base.Finish(machine);

            // Written out only on success; otherwise any token already in the metadata stays.
            if (!string.IsNullOrEmpty(m_token))
            {
                machine.MachineMetaData["token"] = m_token;
            }
        }

        private void OnAuthenticated(bool success, string token)
        {
            if (success && !string.IsNullOrEmpty(token))
            {
                // For a "guid" user the stored token replaces the provider token, so login uses
                // the server's id.
                if (m_targetUser != null && m_targetUser.PrimaryAuthService.Type == "guid")
                {
                    // replace the token with the server guid as it's been downgraded from a display name case.
                    token = m_targetUser.PrimaryAuthService.Token;
                }

                m_token = token;
                this.CurrentState = State.Success;
            }
            else
            {
                this.CurrentState = State.Failure;
            }
        }
    }
}
