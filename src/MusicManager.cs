using UnityEngine;

public enum MusicTrackType
{
    Main,
    Wheel
}

/// <summary>
/// The game's music: the track playing and whether it is muted are kept, and changes are logged.
/// </summary>
public class MusicManager : MelriLor.Core.Singleton<MusicManager>
{
    public bool Muted { get; private set; }

    public MusicTrackType CurrentTrack { get; private set; }

    public void PlayMusic(MusicTrackType track)
    {
        CurrentTrack = track;
        Debug.Log("Music: " + track);
    }

    /// <summary>
    /// Back to the main theme; with restart, from its start even when it is already playing.
    /// </summary>
    public void PlayMainTheme(bool restart = false)
    {
        if (restart || CurrentTrack != MusicTrackType.Main)
        {
            PlayMusic(MusicTrackType.Main);
        }
    }

    public bool IsCurrentlyPlaying(MusicTrackType track)
    {
        return CurrentTrack == track;
    }

    public void MuteMusic()
    {
        Muted = true;
        Debug.Log("Music: muted");
    }

    public void RestoreMusicSetting()
    {
        Muted = false;
        Debug.Log("Music: restored");
    }
}
