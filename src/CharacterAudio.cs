using UnityEngine;

/// <summary>
/// A figure's voice: the character it speaks for and the button (with its collider) that is tapped
/// to hear it.
/// </summary>
public class CharacterAudio : MonoBehaviour
{
    public Character Character;
    public GameObject Button;
}
