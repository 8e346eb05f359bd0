namespace MelriLor.Core
{
    /// <summary>
    /// The core logger; it writes through the engine's log.
    /// </summary>
    public static class Log
    {
        public static void Debug(string message, params object[] args)
        {
            UnityEngine.Debug.Log(args != null && args.Length > 0 ? string.Format(message, args) : message);
        }

        public static void Info(string message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void Warning(string message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        public static void Error(string message)
        {
            UnityEngine.Debug.LogError(message);
        }
    }

    /// <summary>
    /// Internal so that it does not clash with UnityEngine.Debug in the game's files.
    /// </summary>
    internal static class Debug
    {
        public static void Break()
        {
            UnityEngine.Debug.Break();
        }
    }

    /// <summary>
    /// Internal so that it does not clash with UnityEngine.Application in the game's files. The
    /// PCubedManager raises ApplicationPaused when the engine pauses or resumes the app.
    /// </summary>
    internal static class Application
    {
        public static event System.Action<bool> ApplicationPaused;

        internal static void SetPaused(bool paused)
        {
            if (ApplicationPaused != null)
            {
                ApplicationPaused(paused);
            }
        }
    }
}
