/*
 * Runs the bonus wheel popup. The player earns a spin by watching a rewarded video or, when none
 * is loaded, by buying one. The spin runs the pressure gauge, whose chosen zone sets the
 * AdBoostManager multiplier. SpinAvailable is the shared flag: the ad or purchase callback sets
 * it, a first-time player gets it, OnSpinClicked consumes it, and RefreshUI uses it to pick the
 * spin button or the watch-ad button. Events subscribed in Awake keep the buttons and texts in
 * step with the multipliers, video caching, network state and tutorials.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using MelriLor.Core;
using MelriLor.Store;

public class AdBoostController : MonoBehaviour
{
	public Popup Popup;
	public PressureGauge PressureGauge;
	public Button WatchAdButton;
	public Text WatchAdText;
    public Text NoVideoText;
	public GameObject LoadingBar;
	public Button SpinButton;

    [Header("Upgrade Button")]
    public GameObject UpgradeButtonContainer;
    public DCButton UpgradeButton;

    /// <summary>
    /// True from the spin click until the timed coroutine ends, 6.5 seconds later.
    /// </summary>
    public bool IsSpinning { get; private set; }

    public bool SpinAvailable { get; private set; }

	// Use this for initialization
	void Awake ()
	{
	    // A spin is available at wake only when this id equals PayID.GGAD_SPIN, the same pay id passed
	    // to pay() for a spin purchase.
	    SpinAvailable = AdvertisingManager.AddExMoneyId == (int)PayID.GGAD_SPIN;
		IsSpinning = false;
		Popup.OnEnterAnimationEnd += OnEnterAnimationEnd;
		AdBoostManager.Instance.onMultiplierChanged += RefreshVideoUI;
	    AdBoostManager.Instance.onExtraMultiplierChanged += OnExtraMultiplierChanged;

	    AdBoostVideoCacher.OnVideoReadyEvent += OnVideoReady;
	    AdBoostVideoCacher.OnVideoAttemptsMaxxedEvent += OnVideoCachingFailed;
	    TutorialManager.Instance.OnTutorialEnded += OnTutorialEnded;
    }

    private void OnExtraMultiplierChanged()
    {
        // At 1 or below the extra boost is over. Its looping sound stops, then the buttons are
        // redrawn and video caching restarts with a reset cacher.
        if (AdBoostManager.Instance.ExtraMultiplier <= 1)
        {
            SoundManager.Instance.StopSound(ClickerSound.wheelSpinCrazy);
        }

        RefreshUI();
        CacheVideo(true);
    }

    private void OnTutorialEnded(Tutorial tutorial)
	{
	    if (tutorial.Type == Tutorial.TutorialType.EnableNotifications)
	    {
	        OnCloseClicked();
            //Force the first toggle off
	        ClickerGameController.Instance._clickerUIController.Buttons[1].Button.isOn = false;
        }
	}

	private void OnEnterAnimationEnd()
	{
		TutorialManager.Instance.StartTutorial(Tutorial.TutorialType.UsePressureGauge);
	}

	private void OnEnable()
	{
		// A player who has never spun gets a spin on every opening until the first spin. A spin
		// that was already earned is kept across openings.
		SpinAvailable = SpinAvailable || !AdBoostManager.Instance.HasSpunWheelOnce;
		RefreshUI();
		CacheVideo(true);
		MusicManager.Instance.PlayMusic(MusicTrackType.Wheel);

        // The crazy-spin sound plays only while the extra multiplier is above 1.
        // OnExtraMultiplierChanged and OnDisable stop it.
        if (AdBoostManager.Instance.ExtraMultiplier > 1)
        {
            SoundManager.Instance.PlaySoundType(ClickerSound.wheelSpinCrazy, true, 0.3f);
        }
        AdvertisingManager.LoadInterstitialAd1();
    }

	private void CacheVideo(bool resetCacher = false)
	{
		Singleton<AdBoostVideoCacher>.Instance.CacheVideo(resetCacher);
	}

	void OnDisable()
	{
		// The managers are null-checked before use here. The main theme comes back only if the
		// wheel track is still current, so music started meanwhile keeps playing.
		if (MusicManager.Instance!=null && MusicManager.Instance.IsCurrentlyPlaying(MusicTrackType.Wheel))
		{
			MusicManager.Instance.PlayMainTheme();
		}

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.StopSound(ClickerSound.wheelSpinCrazy);
        }
    }

	private void OnVideoReady(bool ready)
	{
		// The cacher events are static and can fire while the popup is hidden, so the UI is
		// touched only when it is active in the hierarchy.
		if (gameObject.activeInHierarchy)
		{
			RefreshVideoUI();
		}
	}

	private void OnVideoCachingFailed()
	{
		if (gameObject.activeInHierarchy)
		{
			RefreshVideoUI();
		    // This text is written after RefreshVideoUI, so it overrides whatever that method put
		    // in NoVideoText.
		    if (NetworkState.CurrentState == ReachabilityState.Offline)
		    {
                NoVideoText.SetText("AdBoost_Offline");
		    }
		    else
		    {
                NoVideoText.SetText("AdBoost_NoVideos");
            }
            LoadingBar.SetActive(false);
		}
	}

    private void RefreshUI()
	{
        // With an extra multiplier above 1 this choice is skipped, because RefreshVideoUI then
        // forces the watch-ad button on and the spin button off.
        if (AdBoostManager.Instance.ExtraMultiplier <= 1)
        {
            bool SpinShowing = this.SpinAvailable;

            this.SpinButton.gameObject.SetActive(SpinShowing);
            this.WatchAdButton.gameObject.SetActive(!SpinShowing);
        }

		RefreshVideoUI();

	    PressureGauge.SetWheelType();

        if (UpgradeButtonContainer != null && UpgradeButton != null)
        {
            // The upgrade button is optional in the scene. When present, it shows only once the
            // shop is unlocked and the 4x wheel has not been bought.
            bool showUpgradeButton = TutorialManager.Instance.IsUnlocked(TutorialManager.Unlockable.ShopScreen) && !ClickerGameController.Instance.HasBought4xWheel;
            UpgradeButtonContainer.SetActive(showUpgradeButton);
        }
    }

	private void RefreshVideoUI()
	{
	    AdvertisingManager.mLog("ExtraMultiplier=" + AdBoostManager.Instance.ExtraMultiplier);

        // While the extra boost is active, the watch-ad button stays visible but non-interactable
        // with the drone text. The method returns before any video logic.
        if (AdBoostManager.Instance.ExtraMultiplier>1)
		{
			this.WatchAdButton.interactable = false;
            this.NoVideoText.SetText("AdBoost_Drone");
            LoadingBar.SetActive(false);
            SpinButton.gameObject.SetActive(false);
            WatchAdButton.gameObject.SetActive(true);
            return;
		}

	    bool isOnline = NetworkState.CurrentState > ReachabilityState.Offline;
        bool videoAvailable = AdvertisingManager.Instance.VideoAvailable;

        this.WatchAdButton.interactable = true;
        // There are three outcomes. With a video ready and the device online, the call to action
        // is highlighted only while the current multiplier is exactly 1. Offline shows the offline
        // text. Online with no video clears the texts and writes the spin price into the button's
        // four Text children, which turns it into a purchase offer.
        if (videoAvailable && isOnline)
        {
            ClickerAnalytics.Instance.ReportCTAEvent(true, "Wheel IVI", "IVI", "Premium");
	        (WatchAdButton as DCButton).CallToActionEnabled = AdBoostManager.Instance.CurrentMultiplier == 1;
        }
        else if (!isOnline)
        {
            this.NoVideoText.SetText("AdBoost_Offline");
            LoadingBar.SetActive(false);
        }
        else
        {
            NoVideoText.text = "";
            LoadingBar.SetActive(false);
            WatchAdText.text = "";
            WatchAdButton.gameObject.SetActive(true);

            AdvertisingManager.FindGameObject(WatchAdButton.gameObject, "Text", 1).GetComponent<UnityEngine.UI.Text>().text = StoreManager.GetPriceStr("ggad_spin") +"可再转一次";
            AdvertisingManager.FindGameObject(WatchAdButton.gameObject, "Text", 2).GetComponent<UnityEngine.UI.Text>().text = StoreManager.GetPriceStr("ggad_spin") + "可再转一次";
            AdvertisingManager.FindGameObject(WatchAdButton.gameObject, "Text", 3).GetComponent<UnityEngine.UI.Text>().text = StoreManager.GetPriceStr("ggad_spin") + "可再转一次";
            AdvertisingManager.FindGameObject(WatchAdButton.gameObject, "Text", 4).GetComponent<UnityEngine.UI.Text>().text = StoreManager.GetPriceStr("ggad_spin") + "可再转一次";
        }
	}

	public void OnWatchAdClicked()
	{
		if (ClickerHelpers.ShowErrorIfOffine())
        {
            RefreshVideoUI();
            return;
        }

		WatchAdText.SetText("Wheel_AwardingSpin");

        //Without a loaded video the spin is offered as a purchase instead
        if (AdvertisingManager.Instance.VideoAvailable)
        {
            ClickerAnalytics.Instance.ReportCTAEvent(false, "Wheel IVI", "IVI", "Premium");
            // Both buttons stay hidden while the video plays. OnAdvertisementShown brings them
            // back through RefreshUI.
            this.SpinButton.gameObject.SetActive(false);
            this.WatchAdButton.gameObject.SetActive(false);
            AdvertisingManager.Instance.ShowVideo(OnAdvertisementShown);
            AdBoostManager.Instance.ShowedAd = true;
        }
        else
        {
            AdvertisingManager.FindGameObject(WatchAdButton.gameObject, "Text", 1).GetComponent<UnityEngine.UI.Text>().text = StoreManager.GetPriceStr("ggad_spin") + "可再转一次";
            AdvertisingManager.FindGameObject(WatchAdButton.gameObject, "Text", 2).GetComponent<UnityEngine.UI.Text>().text = StoreManager.GetPriceStr("ggad_spin") + "可再转一次";
            AdvertisingManager.FindGameObject(WatchAdButton.gameObject, "Text", 3).GetComponent<UnityEngine.UI.Text>().text = StoreManager.GetPriceStr("ggad_spin") + "可再转一次";
            AdvertisingManager.FindGameObject(WatchAdButton.gameObject, "Text", 4).GetComponent<UnityEngine.UI.Text>().text = StoreManager.GetPriceStr("ggad_spin") + "可再转一次";
            // The purchase result goes to the same callback as a video, so a successful payment
            // grants a spin exactly as a watched ad does.
            AdvertisingManager.paySpinResultAction = OnAdvertisementShown;
            AdvertisingManager.pay((int)PayID.GGAD_SPIN);
        }

        SoundManager.Instance.StopSound(ClickerSound.wheelBigWin);
    }

    private void OnAdvertisementShown(bool awardUser)
    {
        // Only a reward grants a spin. A failure shows the interruption message and re-caches
        // without resetting the cacher. In both cases the UI is refreshed before ShowedAd is
        // cleared.
        if (awardUser)
        {
            this.SpinAvailable = true;
        }
        else
        {
            MessagePopup.ShowErrorMessage("AdBoost_VideoInterruptedText", "AdBoost_VideoInterruptedTitle");
            CacheVideo();
        }
        RefreshUI();
        AdBoostManager.Instance.ShowedAd = false;
    }

	public void OnSpinClicked()
	{
		WatchAdText.text = string.Empty;
		WatchAdText.SetText(string.Empty);
		// Input stays blocked and the canvas group non-interactable until the coroutine ends, so
		// nothing can be pressed mid-spin.
		ClickerGameController.Instance._clickerUIController.BlockInput();
		WatchAdText.canvas.GetComponent<CanvasGroup>().interactable = false;
		SpinButton.gameObject.SetActive(false);
		WatchAdButton.gameObject.SetActive(false);
		// The spin is consumed before the animation starts, and caching begins now so a video may
		// be ready for the next spin.
		SpinAvailable = false;
		IsSpinning = true;
		ClickerAnalytics.Instance.RecordWheelSpin();
		CacheVideo();

		PressureGauge.StartAnimation();

		StartCoroutine(HackOnAnimationComplete());
		SoundManager.Instance.StopSound(ClickerSound.wheelBigWin);
		SoundManager.Instance.PlaySoundType(ClickerSound.wheelSpin, 0.25f);
	}
    
	/// <summary>
	/// Fixed delays set the timing. The result is applied 4.5 seconds after the spin starts, and
	/// input returns 2 seconds later, 6.5 seconds in all. Both delays must still cover the gauge
	/// animation if its length changes.
	/// </summary>
	private IEnumerator HackOnAnimationComplete()
	{
        // Wait for the wheel animation to finish.
		yield return new WaitForSeconds(4.5f);
		OnAnimationComplete();
        yield return new WaitForSeconds(2f);
        WatchAdText.canvas.GetComponent<CanvasGroup>().interactable = true;
		WatchAdText.text = "";

        AdvertisingManager.FindGameObject(WatchAdButton.gameObject, "Text", 1).GetComponent<UnityEngine.UI.Text>().text = StoreManager.GetPriceStr("ggad_spin") + "可再转一次";
        AdvertisingManager.FindGameObject(WatchAdButton.gameObject, "Text", 2).GetComponent<UnityEngine.UI.Text>().text = StoreManager.GetPriceStr("ggad_spin") + "可再转一次";
        AdvertisingManager.FindGameObject(WatchAdButton.gameObject, "Text", 3).GetComponent<UnityEngine.UI.Text>().text = StoreManager.GetPriceStr("ggad_spin") + "可再转一次";
        AdvertisingManager.FindGameObject(WatchAdButton.gameObject, "Text", 4).GetComponent<UnityEngine.UI.Text>().text = StoreManager.GetPriceStr("ggad_spin") + "可再转一次";

        IsSpinning = false;
		ClickerGameController.Instance._clickerUIController.UnblockInput();
	}

	public void OnAnimationComplete()
	{
		// With no chosen zone the multiplier is left unchanged, but the UI is still refreshed. For
		// a zone with multiplier 3, WheelSpun listeners receive 3 before SetMultiplier(3) applies
		// it.
		if (PressureGauge.ChosenZone!=null)
		{
			int multiplier = PressureGauge.ChosenZone.Multiplier;
			if (AdBoostManager.Instance.WheelSpun!=null)
			{
				AdBoostManager.Instance.WheelSpun(multiplier);
			}
			AdBoostManager.Instance.SetMultiplier(multiplier);
		}

		RefreshUI();
	}

	public void OnUpgradeClicked()
	{
        AdBoostManager.Instance.ForceGoToBoost = true;
        ClickerGameController.Instance._clickerUIController.OpenBoostsStore();
    }

    public void OnCloseClicked()
	{
		// The popup is looked up by this GameObject's name, so the object must carry the name its
		// popup is registered under.
		Popup popup = SingletonInstance<PopupManager>.Instance.Get(gameObject.name);
		if (popup != null)
		{
			popup.ClosePopup();
		}
	}

    void Update()
    {
        // Show the paid spin price while no ad is available.
        if (!AdvertisingManager.isAdAvailable())
        {
            AdvertisingManager.FindGameObject(WatchAdButton.gameObject, "Text", 1).GetComponent<UnityEngine.UI.Text>().text = StoreManager.GetPriceStr("ggad_spin") +"可再转一次";
            AdvertisingManager.FindGameObject(WatchAdButton.gameObject, "Text", 2).GetComponent<UnityEngine.UI.Text>().text = StoreManager.GetPriceStr("ggad_spin") + "可再转一次";
            AdvertisingManager.FindGameObject(WatchAdButton.gameObject, "Text", 3).GetComponent<UnityEngine.UI.Text>().text = StoreManager.GetPriceStr("ggad_spin") + "可再转一次";
            AdvertisingManager.FindGameObject(WatchAdButton.gameObject, "Text", 4).GetComponent<UnityEngine.UI.Text>().text = StoreManager.GetPriceStr("ggad_spin") + "可再转一次";
        }
    }
}
