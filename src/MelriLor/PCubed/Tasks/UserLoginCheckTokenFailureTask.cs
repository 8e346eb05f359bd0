namespace MelriLor.PCubed.Tasks
{
    using MelriLor.PCubed.Services;
    using MelriLor.PCubed;

    public class UserLoginCheckTokenFailureTask : ServerTask
    {
        public UserLoginCheckTokenFailureTask()
        {
        }

        public override void Start(ServerTaskMachine runner)
        {
            base.Start(runner);

            // Succeeds only on the Facebook or Google invalid-token errors; any other status, or
            // none, leads down the failure branch.
            if (runner.RelevantRequestStatus != null && (runner.RelevantRequestStatus.PCubedError == Error.InvalidFacebookToken || runner.RelevantRequestStatus.PCubedError == Error.InvalidGoogleToken))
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
