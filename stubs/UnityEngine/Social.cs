// Stand-in for the Unity engine (UnityEngine.Social, UnityEngine.SocialPlatforms, CanvasGroup): the phone's game
// service has no signed-in player here, so authentication answers false; CanvasGroup is plain data.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        class LocalUser : ILocalUser
        {
            public bool authenticated { get { return false; } }

            public void Authenticate(Action<bool> callback)
            {
                Debug.Log("Social: sign-in refused, no player signed in on this device");
                callback(false);
            }
        }

        static readonly ILocalUser s_localUser = new LocalUser();

        public static ILocalUser localUser { get { return s_localUser; } }

        public static void ShowAchievementsUI()
        {
            Debug.Log("Social: achievements");
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool interactable = true;
        public float alpha = 1f;
    }
}
