// Stand-in for the device's push-notification service (Android side): it hands out a token for this install.
using System;

namespace DevicePush
{
    public static class PushService
    {
        static string s_token;

        /// <summary>Answers at once with this run's token.</summary>
        public static void RequestToken(Action<string> onToken)
        {
            if (s_token == null)
            {
                s_token = "push-" + Guid.NewGuid().ToString("N");
            }
            onToken(s_token);
        }
    }
}
