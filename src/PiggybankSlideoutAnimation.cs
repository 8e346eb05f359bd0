/*
 * Drives the slideout's two legacy Animation components and tracks whether the panel is shown,
 * which IsVisible reports. OnEnable snaps the first child to its saved position or to zero without
 * playing anything. The choice depends on whether the bank is enabled and holds other than 100
 * gold. SlideIn and SlideOut then play clips and record the new state.
 */
using UnityEngine;
using UnityEngine.UI;

public class PiggybankSlideoutAnimation : MonoBehaviour
{
    private enum State
    {
        On,
        Off
    };

    public Animation SlideAnimation;
	public Animation GoldAnimation;

    private State CurrentState { get; set; }
    private Vector2 DefaultPosition { get; set; }

    public bool IsVisible
    {
        get { return CurrentState == State.On; }
    }

    void Awake()
    {
        // Captured once in Awake as the shown position; OnEnable restores it whenever the panel
        // should start visible.
        DefaultPosition = transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition;
    }

    void OnEnable()
    {
        bool piggyNotBroken = SingletonInstance<PiggybankManager>.Instance.Gold != PiggybankManager.DefaultGoldAmount && SingletonInstance<PiggybankManager>.Instance.IsEnabled;
        if (piggyNotBroken)
        {
            CurrentState = State.On;
            transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = DefaultPosition;
        }
        else
        {
            CurrentState = State.Off;
            transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }
    }

    /// <summary>
    /// Plays even when the panel is already on and always returns true, unlike SlideOut.
    /// </summary>
    public bool SlideIn()
    {
        CurrentState = State.On;
        SlideAnimation.Play("piggybank_slidein");
        return true;
    }

    public bool SlideOut()
    {
        // Returns false without playing when the panel is already off, so repeated slide-outs do
        // nothing.
        if (CurrentState != State.Off)
        {
            CurrentState = State.Off;
            SlideAnimation.Play("piggybank_slideout");
            return true;
        }

        return false;
    }

	public void AnimateFull()
	{
		GoldAnimation.Play ("piggybank_full");
	}

	public void AnimateGold()
	{
        // Stopping first rewinds the clip, so rapid gains restart it from the beginning.
        GoldAnimation.Stop("piggybank_get_gold");
		GoldAnimation.Play ("piggybank_get_gold");
  	}
}
