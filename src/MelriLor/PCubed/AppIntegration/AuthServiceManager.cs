using System;
using System.Collections.Generic;
using Facebook.Unity;

namespace MelriLor.PCubed.AppIntegration
{
    /// <summary>
    /// Signs the player in with one service and hands back the token the server checks.
    /// </summary>
    public abstract class AuthServiceHandler
    {
        public abstract void AuthenticateUser(bool allowUI, Action<bool, string> onAuthenticated);
    }

    /// <summary>
    /// The device's own id: always signed in. The login of a "guid" user uses the server's guid
    /// instead of this token.
    /// </summary>
    public class GuidAuthServiceHandler : AuthServiceHandler
    {
        public override void AuthenticateUser(bool allowUI, Action<bool, string> onAuthenticated)
        {
            onAuthenticated(true, Core.Parameters.UDID);
        }
    }

    /// <summary>
    /// Facebook sign-in; the login dialog is shown only when allowUI is set.
    /// </summary>
    public class FacebookAuthServiceHandler : AuthServiceHandler
    {
        public override void AuthenticateUser(bool allowUI, Action<bool, string> onAuthenticated)
        {
            if (FB.IsLoggedIn || !allowUI)
            {
                onAuthenticated(FB.IsLoggedIn, FB.IsLoggedIn ? AccessToken.CurrentAccessToken.TokenString : null);
                return;
            }
            FB.LogInWithReadPermissions(new[] { "public_profile", "user_friends" }, result =>
            {
                bool success = string.IsNullOrEmpty(result.Error) && !result.Cancelled && result.AccessToken != null;
                onAuthenticated(success, success ? result.AccessToken.TokenString : null);
            });
        }
    }

    public class AuthServiceManager
    {
        static readonly AuthServiceManager s_instance = new AuthServiceManager();

        readonly Dictionary<string, AuthServiceHandler> m_services = new Dictionary<string, AuthServiceHandler>()
        {
            { "guid", new GuidAuthServiceHandler() },
            { "facebook", new FacebookAuthServiceHandler() }
        };

        public static AuthServiceManager Instance { get { return s_instance; } }

        /// <summary>
        /// Null for a service this app has no sign-in for.
        /// </summary>
        public AuthServiceHandler GetAuthService(string service)
        {
            AuthServiceHandler handler;
            return service != null && m_services.TryGetValue(service, out handler) ? handler : null;
        }
    }
}
