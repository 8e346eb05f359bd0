using UnityEngine;

/// <summary>
/// A scene's pool of ready-built figures: the one instance of T, and the Container its figures stay
/// under while nobody borrows them.
/// </summary>
public abstract class VisualsPool<T> : MonoBehaviour where T : VisualsPool<T>
{
    static T s_instance;

    public Transform Container;

    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<T>();
            }
            return s_instance;
        }
    }
}
