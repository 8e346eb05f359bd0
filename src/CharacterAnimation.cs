using UnityEngine;

/// <summary>
/// Plays a figure's idle clip through the rig's Animation.
/// </summary>
[RequireComponent(typeof(Animation))]
public class CharacterAnimation : MonoBehaviour
{
    public AnimationClip DefaultClip;

    Animation m_animation;

    /// <summary>
    /// Hands the default clip to the Animation under the clip's name.
    /// </summary>
    public void Initialise()
    {
        m_animation = GetComponent<Animation>();
        m_animation.AddClip(DefaultClip, DefaultClip.name);
    }

    public void Play()
    {
        m_animation.Play(DefaultClip.name);
    }
}
