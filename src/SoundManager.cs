using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sounds. There is no audio device: each sound gets its own AudioSource, whose
/// state is kept, and playing it is logged.
/// </summary>
public class SoundManager : MelriLor.Core.Singleton<SoundManager>
{
    readonly Dictionary<ClickerSound, AudioSource> m_sources = new Dictionary<ClickerSound, AudioSource>();

    public AudioSource PlaySoundType(ClickerSound sound, float volume = 1, bool loop = false, bool flag = false)
    {
        AudioSource source;
        if (!m_sources.TryGetValue(sound, out source))
        {
            source = gameObject.AddComponent<AudioSource>();
            m_sources[sound] = source;
        }
        source.volume = volume;
        source.loop = loop;
        source.isPlaying = true;
        Debug.Log(string.Format("Sound: {0} (volume {1})", sound, volume));
        return source;
    }

    /// <summary>
    /// Plays the sound at the target volume, looping if asked.
    /// </summary>
    public AudioSource PlaySoundType(ClickerSound sound, bool loop, float target)
    {
        return PlaySoundType(sound, target, loop);
    }

    public void StopSound(ClickerSound sound)
    {
        AudioSource source;
        if (m_sources.TryGetValue(sound, out source) && source.isPlaying)
        {
            source.isPlaying = false;
            Debug.Log(string.Format("Sound stopped: {0}", sound));
        }
    }

    /// <summary>
    /// Plays a clip that is not one of the named sounds, such as a bark.
    /// </summary>
    public void PlaySound(AudioClip clip, float volume)
    {
        Debug.Log(string.Format("Sound: {0} (volume {1})", clip != null ? clip.name : "none", volume));
    }

    public void ClearSounds()
    {
        foreach (var source in m_sources.Values)
        {
            source.isPlaying = false;
        }
    }
}
