namespace MelriLor.PCubed.Tasks
{
    using MelriLor.PCubed.Services;
    using MelriLor.PCubed;

    public class UserLoginCheckTokenFailureTask : ServerTask
    {
        public UserLoginCheckTokenFailureTask()
        {
        }

        public override void Start(ServerTaskMachine machine)
        {
            base.Start(machine);

            // Succeeds only on the Facebook or Google invalid-token errors; any other status, or
            // none, leads down the failure branch.
            if (machine.RelevantRequestStatus != null && (machine.RelevantRequestStatus.PCubedError == Error.InvalidFacebookToken || machine.RelevantRequestStatus.PCubedError == Error.InvalidGoogleToken))
            {
                CurrentState = State.Success;
            }
            else
            {
                CurrentState = State.Failure;
            }
        }
    }
}
