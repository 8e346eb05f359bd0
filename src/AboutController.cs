/*
 * Drives the about screen: while enabled it refreshes four statistics labels every frame from the
 * game controller and investor manager, and it handles the screen's buttons. Start hides a fixed
 * set of child objects once. OnEnable switches to the main theme and preloads an interstitial ad
 * each time the screen appears. Button handlers open external links after an offline check, sign
 * the player into the social platform before showing its achievements or cloud-save UI, hard-reset
 * the game, or close the popup registered as Settings.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using MelriLor.Core;

public class AboutController : MonoBehaviour
{
	public Text SessionEarnings;
	public Text LifetimeEarnings;
	public Text TotalInvestors;
	public Text TotalResets;

	// Use this for initialization
	void Start ()
	{
		UpdateText();

        // Always turn off these buttons.
        AdvertisingManager.SetGameObjectActive(this.gameObject, "GameThing", 0);
        AdvertisingManager.SetGameObjectActive(this.gameObject, "RateGame", 0);
        AdvertisingManager.SetGameObjectActive(this.gameObject, "Credits", 0);
        AdvertisingManager.SetGameObjectActive(this.gameObject, "MoreGames", 0);
        AdvertisingManager.SetGameObjectActive(this.gameObject, "BottomRow", 0);
        AdvertisingManager.SetGameObjectActive(this.gameObject, "PCubedID", 0);
    }

	void OnEnable()
	{
		// OnEnable runs on every activation, unlike Start, so the music switch and ad preload
		// repeat each time the screen is shown.
		MusicManager.Instance.PlayMainTheme(true);
        AdvertisingManager.LoadInterstitialAd1();
    }

	// Update is called once per frame
	void Update ()
	{
		UpdateText();
	}

	public void OnRateClicked()
	{
		SingletonInstance<RateGamePopup>.Instance.DoRateGame();
	}

	public void OnSupportClicked()
    {
        // A true result from the offline check ends the handler, so no link is opened.
        if (ClickerHelpers.ShowErrorIfOffine())
        {
            return;
        }
        // Zero is treated as no id, and the plain support link opens. Any other id is appended as
        // the currentid parameter: id 42 gives the support link followed by "&currentid=42".
        if (TIRPCubedManager.Instance.PCubedID != 0)
        {
            string url = string.Format( "{0}&currentid={1}", MelriLor.Core.Links.CustomerSupport(), TIRPCubedManager.Instance.PCubedID );
		    Application.OpenURL(url);
        }
        else
        {
            string url = MelriLor.Core.Links.CustomerSupport();
		    Application.OpenURL(url);
        }
    }

    public void OnMoreGamesClicked()
    {
        if (ClickerHelpers.ShowErrorIfOffine())
        {
            return;
        }
        string url = MelriLor.Core.Links.MoreGames();
        // Each click builds a new web view, and the field is pointed at the latest one.
        m_WebView = new WebView( "CrossClose" );
        m_WebView.Load( new Uri( url ) );
        m_WebView.Show();
    }

    private WebView m_WebView;

    public void OnGameCenterClicked()
    {
        ShowAchievementsUI();
    }

    public void OnGooglePlayClicked()
    {
        ShowAchievementsUI();
    }

    public void OnGooglePlaySavedGamesClicked()
    {
        CloudSaveManager manager = SingletonInstance<CloudSaveManager>.Instance;

        if (Social.localUser.authenticated)
        {
            manager.ShowUI();
        }
        else
        {
            // Input is blocked during the asynchronous sign-in. The callback unblocks it before
            // branching, so input comes back on both success and failure.
            ClickerGameController.Instance._clickerUIController.BlockInput();

            ClickerGameController.Instance.DoSocialSignIn(false, (success) =>
            {
                ClickerGameController.Instance._clickerUIController.UnblockInput();
                if (success)
                {
                    manager.ShowUI();
                }
                else
                {
                    MessagePopup.ShowErrorMessage("Dialog_SocialSignIn_GooglePlay_CloudSave", "Dialog_SocialSignIn_Title");
                }
            });
        }
    }

    private void ShowAchievementsUI()
    {
        // There are three cases. A signed-in player sees achievements at once. A signed-out player
        // on Android signs in first and sees them only on success. A signed-out player elsewhere
        // gets an error message with no sign-in attempt.
        if (Social.localUser.authenticated)
        {
            Social.ShowAchievementsUI();
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            ClickerGameController.Instance._clickerUIController.BlockInput();

            ClickerGameController.Instance.DoSocialSignIn(false, (success) =>
            {
                ClickerGameController.Instance._clickerUIController.UnblockInput();
                if (success)
                {
                    Social.ShowAchievementsUI();
                }
                else
                {
                    MessagePopup.ShowErrorMessage("Dialog_SocialSignIn_GooglePlay", "Dialog_SocialSignIn_Title");
                }
            });
        }
        else
        {
            MessagePopup.ShowErrorMessage("Dialog_SocialSignIn_GameCenter", "Dialog_SocialSignIn_Title");
        }
    }

	public void OnResetClicked()
	{
		ClickerGameController.Instance.HardResetGame();
	}

	public void OnCloseClicked()
	{
		// Get can return null when no popup named Settings is registered, and then the click does
		// nothing.
		Popup popup = SingletonInstance<PopupManager>.Instance.Get("Settings");
		if (popup!=null)
		{
			popup.ClosePopup();
		}
	}

	/// <summary>
	/// UpdateText is called from Update as well as Start, so the labels follow the controller
	/// values on every frame the screen is active.
	/// </summary>
	private void UpdateText()
	{
		ClickerHelpers.PrettyPrintDoubleWithLabelStrippingZeros(ClickerGameController.Instance.CurrentSessionCashTotal,SessionEarnings);
		ClickerHelpers.PrettyPrintDoubleWithLabel(ClickerGameController.Instance.LifeTimeEarnings,LifetimeEarnings);
		// The reset count is shown one higher than the stored value, grouped and with no decimals.
		// For example, 1234 stored resets display as 1,235 in a culture that groups with commas.
		TotalResets.text = (ClickerGameController.Instance.LifeTimeResets + 1).ToString("N0");
		// Only the investor total passes the extra 0 argument to the formatter.
		ClickerHelpers.PrettyPrintDoubleWithLabelStrippingZeros(InvestorManager.Instance.LifeTimeInvestorsEarned,TotalInvestors,0);
	}
}
