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

    public void OpenPopup()
    {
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
        StartCoroutine(AfterAnimation(ExitDuration, () =>
        {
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
