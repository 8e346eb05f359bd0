using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A popup screen: opening shows it and plays its enter animation, closing plays the exit animation and
/// then hides it. The animation events are raised when each animation starts or ends.
/// </summary>
public class Popup : MonoBehaviour
{
    public float EnterDuration = 0.25f;
    public float ExitDuration = 0.25f;

    public Action OnEnterAnimationEnd;
    public Action OnExitAnimationStart;
    public Action OnExitAnimationEnd;

    Coroutine m_closing;

    /// <summary>
    /// Opening cancels a close that is still animating, so the popup stays open; a second close replaces the
    /// first one's timer, so only one is ever pending.
    /// </summary>
    public void OpenPopup()
    {
        if (m_closing != null)
        {
            StopCoroutine(m_closing);
            m_closing = null;
        }
        gameObject.SetActive(true);
        SetTrigger("Open");
        StartCoroutine(AfterAnimation(EnterDuration, OnEnterAnimationEnd));
    }

    public void ClosePopup()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (OnExitAnimationStart != null)
        {
            OnExitAnimationStart();
        }
        SetTrigger("Close");
        if (m_closing != null)
        {
            StopCoroutine(m_closing);
        }
        m_closing = StartCoroutine(AfterAnimation(ExitDuration, () =>
        {
            m_closing = null;
            gameObject.SetActive(false);
            if (OnExitAnimationEnd != null)
            {
                OnExitAnimationEnd();
            }
        }));
    }

    void SetTrigger(string trigger)
    {
        var animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetTrigger(trigger);
        }
    }

    IEnumerator AfterAnimation(float seconds, Action onEnd)
    {
        yield return new WaitForSeconds(seconds);
        if (onEnd != null)
        {
            onEnd();
        }
    }
}
