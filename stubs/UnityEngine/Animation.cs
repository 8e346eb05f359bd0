// Stand-in for the Unity engine (UnityEngine): Animator and Animation keep what they are told as data; nothing moves.
using System;
using System.Collections.Generic;

namespace UnityEngine;

// Only its name and length matter: the time an Animation counts it as playing.
public sealed class AnimationClip : Object
{
    public float length;
}

// No state machine runs: a trigger stays set until ResetTrigger, and Play just names the current state.
public class Animator : Behaviour
{
    [NonSerialized] List<string> m_triggers = new();
    [NonSerialized] string m_state;

    public float speed { get; set; } = 1f;
    // Unity builds the animator's graph while its object is active and the component enabled.
    public bool isInitialized => isActiveAndEnabled;
    public void SetTrigger(string name) { if (!m_triggers.Contains(name)) m_triggers.Add(name); }
    public void ResetTrigger(string name) => m_triggers.Remove(name);
    public void Play(string stateName) => m_state = stateName;

    // Stand-in only, for tests and the start: the triggers set now (in the order set) and the state last played.
    public IReadOnlyList<string> Triggers => m_triggers;
    public string CurrentState => m_state;
}

// One clip at a time, by name, playing for the clip's length in game time; a name with no clip (AddClip) ends at once.
public sealed class Animation : Behaviour
{
    Dictionary<string, AnimationClip> m_clips = new();
    [NonSerialized] string m_playing;
    [NonSerialized] float m_started;

    public void AddClip(AnimationClip clip, string newName) => m_clips[newName] = clip;
    public bool Play(string animation) { m_playing = animation; m_started = Time.time; return m_clips.ContainsKey(animation); }
    public bool IsPlaying(string name) =>
        name == m_playing && m_clips.TryGetValue(name, out AnimationClip clip) && Time.time - m_started < clip.length;
    public void Stop(string name) { if (name == m_playing) m_playing = null; }

    // Stand-in only: the animation last played and not stopped.
    public string CurrentAnimation => m_playing;
}
