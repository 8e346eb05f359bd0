// Stand-in for the Facebook SDK for Unity (Facebook.Unity): sign-in gives one user, whose token comes from
// a setting (FB.StandInToken, or the FACEBOOK_TOKEN environment variable); with no token set, sign-in fails.
// The Graph API has no pictures here: every query is answered at once with a blank placeholder picture.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }

        public static AccessToken CurrentAccessToken { get; internal set; }
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public enum HttpMethod
    {
        GET
    }

    class GraphResult : IGraphResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public Texture2D Texture { get; set; }
    }

    class LoginResult : ILoginResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public static class FB
    {
        /// <summary>Stand-in only: the token the one user signs in with.</summary>
        public static string StandInToken = Environment.GetEnvironmentVariable("FACEBOOK_TOKEN");

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            var result = new LoginResult();
            if (string.IsNullOrEmpty(StandInToken))
            {
                result.Cancelled = true;
            }
            else
            {
                AccessToken.CurrentAccessToken = new AccessToken(StandInToken, "fb-user");
                result.AccessToken = AccessToken.CurrentAccessToken;
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>A Graph API query: answered at once with a blank picture named after the query's path.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            if (callback != null)
            {
                callback(new GraphResult { Texture = new Texture2D(1, 1) { name = query.Split('?')[0] } });
            }
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }
    }
}
