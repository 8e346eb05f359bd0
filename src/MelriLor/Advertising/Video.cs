namespace MelriLor.Advertising
{
    /// <summary>
    /// One rewarded video: where it is in its life, and whether watching it earned the reward.
    /// </summary>
    public class Video
    {
        public enum AdState
        {
            NotLoaded,
            Loading,
            Ready,
            Showing,
            Finished
        }

        public AdState State { get; set; }

        public bool AwardUser { get; set; }
    }
}
