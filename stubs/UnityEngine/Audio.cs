// Stand-in for the Unity engine (UnityEngine): an audio source is plain data; there is no audio device.
namespace UnityEngine;

public sealed class AudioSource : Behaviour
{
    public float volume = 1f;
    public bool loop;
    public bool isPlaying;
}

public sealed class AudioClip : Object
{
}
