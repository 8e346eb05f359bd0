using UnityEngine;

/// <summary>
/// The dog companion in the sector, with the barks it can make.
/// </summary>
public class DogIAPController : MonoBehaviour
{
    public AudioClip[] BarkSounds = new AudioClip[0];
}
