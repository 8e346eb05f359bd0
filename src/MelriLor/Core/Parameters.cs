using System.Globalization;

namespace MelriLor.Core
{
    /// <summary>
    /// What the app knows of itself and of the device it runs on.
    /// </summary>
    public static class Parameters
    {
        public static string UnknownParamString { get { return "unknown"; } }

        public static string AppVersion
        {
            get { return string.IsNullOrEmpty(UnityEngine.Application.version) ? UnknownParamString : UnityEngine.Application.version; }
        }

        /// <summary>
        /// Made once per install and kept in the player prefs, so the device keeps its id.
        /// </summary>
        public static string UDID
        {
            get
            {
                const string key = "melrilor:udid";
                if (!UnityEngine.PlayerPrefs.HasKey(key))
                {
                    UnityEngine.PlayerPrefs.SetString(key, System.Guid.NewGuid().ToString("N"));
                    UnityEngine.PlayerPrefs.Save();
                }
                return UnityEngine.PlayerPrefs.GetString(key);
            }
        }

        public static string DeviceType { get { return UnityEngine.Application.platform.ToString(); } }

        public static string DeviceName { get { return System.Environment.MachineName; } }

        public static string OsVersion { get { return System.Environment.OSVersion.VersionString; } }

        public static string Locale { get { return CultureInfo.CurrentCulture.Name.Length > 0 ? CultureInfo.CurrentCulture.Name : "en-US"; } }

        public static string Carrier { get { return UnknownParamString; } }

        public static string SecurityScore { get { return "0"; } }
    }
}
