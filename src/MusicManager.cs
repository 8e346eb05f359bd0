using UnityEngine;

/// <summary>
/// The game's music: only whether it is muted is kept, and changes are logged.
/// </summary>
public class MusicManager : MonoBehaviour
{
    static MusicManager s_instance;

    public static MusicManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<MusicManager>();
            }
            return s_instance;
        }
    }

    public bool Muted { get; private set; }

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
