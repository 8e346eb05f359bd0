using UnityEngine;

/// <summary>
/// A scene's pool of ready-built figures: the one instance of T, and the Container its figures stay
/// under while nobody borrows them.
/// </summary>
public abstract class VisualsPool<T> : MelriLor.Core.Singleton<T> where T : VisualsPool<T>
{
    public Transform Container;
}
