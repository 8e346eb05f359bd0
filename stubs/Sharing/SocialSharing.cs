// Stand-in for the sharing service (MelriLor.Social.SocialSharing, which hands a post to the phone's share
// sheet and the apps on it): nothing leaves the machine, each share is logged with its texts, link and picture.
using UnityEngine;

namespace MelriLor.Social
{
    public static class SocialSharing
    {
        public class ScreenshotShareInfo
        {
            public string FacebookShareText;
            public string TwitterShareText;
            public string ShareLink;
        }

        public static void ShareTexture(ScreenshotShareInfo info, Texture2D texture)
        {
            Debug.Log(string.Format("SocialSharing: Facebook \"{0}\", Twitter \"{1}\", link {2}, picture {3}",
                info.FacebookShareText, info.TwitterShareText, info.ShareLink,
                texture == null ? "none" : string.Format("{0}x{1} {2}", texture.width, texture.height, texture.name).TrimEnd()));
        }
    }
}
