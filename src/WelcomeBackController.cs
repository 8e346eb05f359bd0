/*
 * Shows a welcome-back popup that reports offline time and the cash earned meanwhile, and offers a
 * rewarded video that credits that cash a second time. The parameterless Show computes the offline
 * figures, credits the cash at once and returns early unless several conditions hold; the overload
 * then fills the labels, opens the popup and starts WaitForVideo. WaitForVideo waits for an ad
 * video and passes the cooldown result to VideoAvailabilityChanged, whose only subscriber here is
 * SetVideoButtonActive. Clicking double-up closes the popup and runs ShowVideo when the exit
 * animation ends. ShowVideo detaches OnExitAnimationStart so that this close keeps the state, and
 * VideoWatched attaches it again.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Popup))]
public class WelcomeBackController : MonoBehaviour {
	public Button ContinueButton;
	
	public Text offlineTimeLabel;
	public Text earnedAmountLabel;
	public DCButton DoubleUpButton;
	
	private double AmountEarned;
	private double TotalSeconds;
	
	private bool DoingVideo;
	/// <summary>
	/// Subscribed only in Show when not from skip and removed in OnExitAnimationStart, so a
	/// non-null value also marks that the double-up button is being managed.
	/// </summary>
	private Action<bool> VideoAvailabilityChanged;
	private bool FromSkip = false;
	
	private bool coroutineRunning = false;
	private bool videoSelected = false;
	
	/// <summary>
	/// 3 * 60 = 180 seconds; 120 seconds offline, for example, shows no popup.
	/// </summary>
	private static int WELCOME_BACK_TIMEOUT = 3 * 60; // Minutes * Seconds
	private static int WELCOME_BACK_MIN_CASH = 10;
	// Use this for initialization
	void Awake () {
		Popup popup = GetComponent<Popup>();
		
		popup.OnEnterAnimationEnd += OnEnterAnimationEnd;
		popup.OnExitAnimationStart += OnExitAnimationStart;
		// StopCoroutine by name only stops coroutines started through the string overload, which
		// is how Show starts WaitForVideo.
		popup.OnExitAnimationStart += StopCoroutineIfRunning;
		popup.OnExitAnimationEnd += OnExitAnimationEnd;
	}

	void StopCoroutineIfRunning ()
	{
		if (coroutineRunning) {
			StopCoroutine("WaitForVideo");
			coroutineRunning = false;
		}
	}
	
	void OnEnterAnimationEnd ()
	{
		ContinueButton.gameObject.SetActive(true);
	}
	
	void OnExitAnimationStart ()
	{
		ContinueButton.gameObject.SetActive(false);
		DoingVideo = false;
		
		TutorialManager.Instance.WelcomeBack = false;
		
		// In skip mode the handler was never added, so it is not removed here.
		if (VideoAvailabilityChanged != null && !FromSkip)
			VideoAvailabilityChanged -= SetVideoButtonActive;
	}
	
	void OnExitAnimationEnd ()
	{
		// While the popup is closing for the video, videoSelected is true, so WelcomeBackShown is
		// set only on a later close.
		if(!videoSelected)
			TutorialManager.Instance.WelcomeBackShown = true;
	}
	
	public void Show()
	{
		ClickerGameController gameController = ClickerGameController.Instance;
		
		double time = gameController.SecondsSinceLastSave();
		double amount = gameController.EarningsSinceLastSave(true);
		
		// Add the cash early because it increases the user's h-score
		gameController.AddCash(amount, true);

		// While a video is in progress the cash is still credited, but no second popup opens.
		if (DoingVideo)
			return;
		
		TutorialManager tutorialManager = TutorialManager.Instance;
		// ShowedAd is cleared on each early return, so one ad suppresses one welcome-back only.
		if (time < WELCOME_BACK_TIMEOUT || amount < WELCOME_BACK_MIN_CASH || AdBoostManager.Instance.ShowedAd ||
		    (tutorialManager.CurrentTutorial != null || !tutorialManager.IsComplete(Tutorial.TutorialType.CauseDoomsday) || !tutorialManager.IsComplete(Tutorial.TutorialType.DoomsdayIntro))) {
			AdBoostManager.Instance.ShowedAd = false;
			return;
		}

		// Disable seconds and apples boosts
		TutorialManager.Instance.WelcomeBack = true; 
			
		// The video is offered only once the cooldown has passed and the ad manager reports a
		// video.
		bool videoAvailable = DateTime.Now >= gameController.WelcomeBackVideoNextAvailable && SingletonInstance<AdvertisingManager>.Instance.VideoAvailable;
		Show(time, amount, videoAvailable, false);
	}
	
	public void Show(double totalSeconds, double amountEarned, bool allowDouble, bool fromSkip)
	{
		AmountEarned = amountEarned;
		TotalSeconds = totalSeconds;
		FromSkip = fromSkip;
		
		
		string text = LocalizationManager.Instance.GetLocalizedText("Welcome_Back_Description","You were offline for {0} and earned");
		offlineTimeLabel.SetText(string.Format(text, ClickerHelpers.DoubleToTimeLongVersion((float) totalSeconds)));
		earnedAmountLabel.text = ClickerHelpers.PrettyPrintDouble(amountEarned, 2, false);
		GetComponent<Popup>().OpenPopup();
		OddballManager.Instance.StartCoroutine(OddballManager.Instance.UpdateUserState());
		SoundManager.Instance.PlaySoundType(ClickerSound.nufPopup, 0.35f, false, false);
		
		if (!fromSkip)
		{
			SetVideoButtonActive(allowDouble);
			VideoAvailabilityChanged += SetVideoButtonActive;

			if (allowDouble)
				ClickerAnalytics.Instance.ReportCTAEvent (true, "Double IVI", "IVI", "Premium");
		}
		else
			SetVideoButtonActive(false);
		
		// Started in both modes; coroutineRunning lets an exit stop it before it fires.
		StartCoroutine("WaitForVideo");
		coroutineRunning = true;
	}
	
	IEnumerator WaitForVideo()
	{
		// WaitUntil tests the lambda once per frame until the ad manager reports a video.
		yield return new WaitUntil(() => {return SingletonInstance<AdvertisingManager>.Instance.VideoAvailable;});
		ClickerGameController gameController = ClickerGameController.Instance;
		
		// Only show video as being available after they've finished the video prompt dialog; a button
		// already shown was reported in Show
		if (VideoAvailabilityChanged != null && !DoubleUpButton.interactable && DateTime.Now >= gameController.WelcomeBackVideoNextAvailable)
			ClickerAnalytics.Instance.ReportCTAEvent (true, "Double IVI", "IVI", "Premium");

		// The cooldown is checked again here, so the button stays hidden during the cooldown even
		// when a video is available.
		if (VideoAvailabilityChanged != null)
			VideoAvailabilityChanged(DateTime.Now >= gameController.WelcomeBackVideoNextAvailable);

		coroutineRunning = false;
	}
		
	/// <summary>
	/// Runs as a one-shot OnExitAnimationEnd handler added by WatchVideoClicked and removes itself,
	/// so later closes do not replay the video.
	/// </summary>
	void ShowVideo()
	{
		ClickerAnalytics.Instance.ReportCTAEvent (false, "Double IVI", "IVI", "Premium");
		bool videoAvailable = SingletonInstance<AdvertisingManager>.Instance.VideoAvailable;
		
		Popup popup = GetComponent<Popup>();
		popup.OnExitAnimationEnd -= ShowVideo;
		
		if (videoAvailable)
		{
			// Detach the exit handler before closing for the video so this close doesn't clear
			// DoingVideo or WelcomeBack or drop the VideoAvailabilityChanged listener; VideoWatched
			// reattaches it.
			if (popup.OnExitAnimationStart != null)
				popup.OnExitAnimationStart -= OnExitAnimationStart;
			
			ContinueButton.gameObject.SetActive(false);
			popup.ClosePopup();
			
			DoingVideo = true;
			SingletonInstance<AdvertisingManager>.Instance.ShowVideo(VideoWatched);
		}
		else
		{
			// Clearing videoSelected lets the next close set WelcomeBackShown.
			videoSelected = false;
			SetVideoButtonActive(false);
			
			if (ClickerHelpers.ShowErrorIfOffine())
				return;

			MessagePopup.ShowErrorMessage("AdBoost_VideoInterruptedText", "AdBoost_VideoInterruptedTitle");
		}
	}
	
	/// <summary>
	/// The video starts only after the close animation ends, through ShowVideo.
	/// </summary>
	void WatchVideoClicked()
	{
		videoSelected = true;
		Popup popup = GetComponent<Popup>();
		popup.OnExitAnimationEnd += ShowVideo;
		popup.ClosePopup();
	}
	
	void VideoWatched(bool reward)
	{
		videoSelected = false;
		
		SetVideoButtonActive(false);
		
		// AmountEarned was already credited in Show, so adding it again doubles the total: 500
		// earned shows 1000.
		if (reward)
		{
			ClickerGameController gameController = ClickerGameController.Instance;
			gameController.AddCash(AmountEarned, true);
			// Starts the cooldown that Show and WaitForVideo compare against DateTime.Now.
			gameController.WelcomeBackVideoNextAvailable = DateTime.Now.AddSeconds(SettingsManager.Instance.WelcomeBackVideoCooldown);
			TutorialManager.Instance.WelcomeBack = true;

			string text = LocalizationManager.Instance.GetLocalizedText("Double_Up_Monkey","Oops! Looks like my math was wrong. You actually earned");
			offlineTimeLabel.SetText(text);
			earnedAmountLabel.text = ClickerHelpers.PrettyPrintDouble((AmountEarned*2), 2, false);
			GetComponent<Popup>().OpenPopup();
			OddballManager.Instance.StartCoroutine(OddballManager.Instance.UpdateUserState());
			SoundManager.Instance.PlaySoundType(ClickerSound.nufPopup, 0.35f, false, false);
			
			gameController.SaveData(false);
		}
		else
		{
			// The popup reopens with its first text and amount, since the labels were not changed.
			GetComponent<Popup>().OpenPopup();
			MessagePopup.ShowErrorMessage("AdBoost_VideoInterruptedText", "AdBoost_VideoInterruptedTitle");
		}
			
		
		Popup popup = GetComponent<Popup>();
		// Reattaches the handler that ShowVideo detached, so the next close resets the state
		// again.
		popup.OnExitAnimationStart += OnExitAnimationStart;
	}
	
	void SetVideoButtonActive(bool active)
	{
		// Hides the button's parent object too, not just the button.
		DoubleUpButton.gameObject.transform.parent.gameObject.SetActive(active);
		DoubleUpButton.CallToActionEnabled = active;
		DoubleUpButton.enabled = active;
		DoubleUpButton.interactable = active;
	}
	
	// Event System
	public void OnDoubleUpClicked()
	{
		WatchVideoClicked();
	}
}
