using System;

namespace MelriLor.Notifications
{
    /// <summary>
    /// Registers the device with the device's push service; once the token comes, it is kept in
    /// PushToken and DeviceRegistered is raised with it.
    /// </summary>
    public class PushNotifications
    {
        static readonly PushNotifications s_instance = new PushNotifications();

        public static PushNotifications Instance { get { return s_instance; } }

        public string PushToken { get; private set; }

        public event Action<string> DeviceRegistered;

        public void RegisterDevice()
        {
            DevicePush.PushService.RequestToken(token =>
            {
                PushToken = token;
                if (DeviceRegistered != null)
                {
                    DeviceRegistered(token);
                }
            });
        }
    }
}
