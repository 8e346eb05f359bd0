using System;
using System.Collections;
using MelriLor.Core;
using UnityEngine;

/// <summary>
/// Gets a video ready for the bonus wheel: asks the advertising manager, and tries again a few times
/// while none is ready (none can be while the device is offline) before giving up.
/// </summary>
public class AdBoostVideoCacher : Singleton<AdBoostVideoCacher>
{
    public static event Action<bool> OnVideoReadyEvent;
    public static event Action OnVideoAttemptsMaxxedEvent;

    public int MaxAttempts = 3;
    public float SecondsBetweenAttempts = 5f;

    int m_attempts;
    bool m_caching;

    /// <summary>
    /// Starts caching unless it already runs; reset gives it its full number of attempts again.
    /// </summary>
    public void CacheVideo(bool reset)
    {
        if (reset)
        {
            m_attempts = 0;
        }
        if (!m_caching)
        {
            StartCoroutine(Cache());
        }
    }

    IEnumerator Cache()
    {
        m_caching = true;
        while (true)
        {
            bool ready = false;
            SingletonInstance<AdvertisingManager>.Instance.CacheVideo(answer => ready = answer);
            if (ready && NetworkState.CurrentState != ReachabilityState.Offline)
            {
                if (OnVideoReadyEvent != null)
                {
                    OnVideoReadyEvent(true);
                }
                break;
            }
            m_attempts++;
            if (m_attempts >= MaxAttempts)
            {
                Debug.Log("AdBoost: no video after " + m_attempts + " attempts");
                if (OnVideoAttemptsMaxxedEvent != null)
                {
                    OnVideoAttemptsMaxxedEvent();
                }
                break;
            }
            yield return new WaitForSeconds(SecondsBetweenAttempts);
        }
        m_caching = false;
    }
}
