using System;
using UnityEngine;

/// <summary>
/// Tells the room when it comes on or goes off screen, from the renderer's visibility messages.
/// </summary>
public class RoomCullIfOffscreen : MonoBehaviour
{
    public event Action<bool> OnActiveStateChanged;

    void OnBecameVisible()
    {
        if (OnActiveStateChanged != null)
        {
            OnActiveStateChanged(true);
        }
    }

    void OnBecameInvisible()
    {
        if (OnActiveStateChanged != null)
        {
            OnActiveStateChanged(false);
        }
    }
}
