/*
 * Base class for scene components that expose the first awakened instance of their type through a
 * static Instance. A later duplicate logs an error and leaves Instance pointing at the first.
 * Subclasses that override Awake must call base.Awake to register.
 */
using UnityEngine;
using MelriLor.Core;

public abstract class SingletonInstance<T> : MonoBehaviour where T : SingletonInstance<T>
{
	public static T Instance { get; private set; }

	protected virtual void Awake()
	{
		if (SingletonInstance<T>.Instance == null)
		{
			SingletonInstance<T>.Instance = this as T;
		}
		else
		{
            Log.Error("An instance of " + typeof(T) + " already exists");
        }
	}
}
