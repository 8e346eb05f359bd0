using UnityEngine;

/// <summary>
/// The dog companion in the sector, with the barks it can make.
/// </summary>
public class DogIAPController : MonoBehaviour
{
    public AudioClip[] barkAudio = new AudioClip[0];
    public float barkVolume = 1f;
}
