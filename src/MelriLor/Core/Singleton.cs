using UnityEngine;

namespace MelriLor.Core
{
    /// <summary>
    /// A MonoBehaviour of which one lives at a time: Instance is the one found in the scene, kept
    /// until it is destroyed.
    /// </summary>
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        static T s_instance;

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = Object.FindObjectOfType<T>();
                }
                return s_instance;
            }
        }
    }
}
