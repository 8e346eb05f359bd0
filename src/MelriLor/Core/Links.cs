using System;

namespace MelriLor.Core
{
    /// <summary>
    /// The game's web pages, all on its own server and made from the connection's server address and app
    /// key: customer support (its address already has a query, so more parameters follow with "&amp;"),
    /// the maker's other games, and the link a share carries. Set up when the server connection is made.
    /// </summary>
    public static class Links
    {
        static string s_server = "";
        static string s_appKey = "";

        public static void Setup(string serverUrl, string appKey)
        {
            s_server = (serverUrl ?? "").TrimEnd('/');
            s_appKey = Uri.EscapeDataString(appKey ?? "");
        }

        public static string CustomerSupport()
        {
            return s_server + "/support?app=" + s_appKey;
        }

        public static string MoreGames()
        {
            return s_server + "/games?app=" + s_appKey;
        }

        public static string Share()
        {
            return s_server + "/share?app=" + s_appKey;
        }
    }
}
