/*
 * Coordinates in-game sharing. Each Do...Share method records the share kind and message text,
 * fills the matching populator and blocks game input. Except for invites, it also shows Flash and
 * runs DoScreenShot, which captures the screen area under ScreenShotZone into textureToShare. That
 * texture goes to GetSocialPopup, and the destination the player picks comes back through
 * ShareWith, which reports analytics and posts the texture with the stored message.
 * HideShareScreen restores the screen state and raises OnShareComplete.
 */
using UnityEngine;
using System.Collections;

using MelriLor.Core;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using MelriLor.Social;

public class SocialShareManager : MelriLor.Core.Singleton<SocialShareManager>
{
	public Canvas Canvas;
	public RectTransform ScreenShotZone;
	public GameObject Darkenator;
	public GameObject Flash;
	public bool Rotate2Landscape;
	
	public SocialShareDoomsdayPopulator DoomsdayPopulator;
    public SocialShareFriendComparePopulator FriendPopulator;
    public SocialShareRoomiePopulator RoomiePopulator;

    public string[] InviteStringID;

	

    private string m_facebookShareString;
    private string m_twitterShareString;
	private string m_imagePath;

    public static System.Action OnShareComplete;

    /// <summary>
    /// This defaults to DOOMSDAY, the first enum member, until a share method sets it; ShareWith
    /// and DoInviteShare both read it.
    /// </summary>
    private ShareOpportunityType shareType;

    enum ShareOpportunityType
    {
        DOOMSDAY,
        NEW_ROOMIE,
        SPACE_INVITER,
        FRIEND_COMPARER
    }

    private int m_apocalypseIndex;
    /// <summary>
    /// Holds the image for the current share from capture or load until the later ShareWith call.
    /// </summary>
    private Texture2D textureToShare;

    void Awake()
    {
        NetworkState.NetworkStateChanged += OnNetworkStateChanged;
    }

    public bool IsInvite()
    {
        return shareType == ShareOpportunityType.SPACE_INVITER;
    }

    private void OnNetworkStateChanged(NetworkState.Status status)
    {
    }

    /// <summary>
    /// oddballIndex is used directly as an index into OddballManager's Oddballs, so it must be in range.
    /// </summary>
    public void DoNewRoomieShare(int oddballIndex)
    {
        AdvertisingManager.mLog("DoNewRoomieShare");

        if (CheckGetSocialAvailable() == false)
        {
            MessagePopup.ShowOfflineMessage();
        }
        else
        {
            shareType = ShareOpportunityType.NEW_ROOMIE;

            ClickerGameController.Instance._clickerUIController.BlockInput();
            Oddball roomie = OddballManager.Instance.Oddballs[oddballIndex];

            RoomiePopulator.Populate(roomie);

            // Only the Facebook string is set here, and ShareWith uses it for both the Facebook
            // and Twitter text.
            m_facebookShareString = RoomiePopulator.FinalShareText;

            Flash.SetActive(true);

            Darkenator.SetActive(true);
            // Flash stays visible until DoScreenShot hides it just before the capture.
            StartCoroutine(DoScreenShot());
        }
    }

	public void DoFriendComparerShare(FriendComparePopup.DataCompare user, FriendComparePopup.DataCompare friend)
	{
		AdvertisingManager.mLog("DoFriendComparerShare");

		if(CheckGetSocialAvailable() == false)
		{
			MessagePopup.ShowOfflineMessage();
			return;
		}

		Darkenator.SetActive(true);
        shareType = ShareOpportunityType.FRIEND_COMPARER;

        FriendPopulator.Populate(user, friend);
        m_facebookShareString = FriendPopulator.FinalShareText;
        Flash.SetActive(true);

        ClickerGameController.Instance._clickerUIController.BlockInput();
        StartCoroutine(this.DoScreenShot());
    }
    public void DoInviteShare()
    {
        AdvertisingManager.mLog("DoInviteShare");

        if (CheckGetSocialAvailable() == false)
        {
            MessagePopup.ShowOfflineMessage();
            return;
        }

        // Because shareType starts as DOOMSDAY, the first invite loads the image. Repeated invites
        // reuse that texture, while an invite after a screenshot share replaces the screenshot.
        if (shareType != ShareOpportunityType.SPACE_INVITER)
        {
            textureToShare = Resources.Load<Texture2D>("GetSocialInviteImage");
        }

        shareType = ShareOpportunityType.SPACE_INVITER;
        string shareTextID = InviteStringID.GetRandom();
        m_facebookShareString = LocalizationManager.Instance.GetLocalizedText(shareTextID, shareTextID);
        ClickerGameController.Instance._clickerUIController.BlockInput();

        // Invites skip DoScreenShot and its HideShareScreen call, so input stays blocked until the
        // popup's ClosePopup reaches Clear.
        DoGetSocialShare();

    }

    public void DoDoomsDayScreenshot(SocialShareData apocalypseData, SocialShareData environmentData, string doomsdayText, string mutantText)
	{
        AdvertisingManager.mLog("DoDoomsDayScreenshot");

        if (CheckGetSocialAvailable() == false)
		{
			MessagePopup.ShowOfflineMessage();
			return;
		}

		Darkenator.SetActive(true);
		

		string shareTextID = apocalypseData.SocialText.GetRandom();
		// Unlike the other messages, a missing translation here falls back to a fixed English
		// sentence instead of the ID.
		string textToDisplay = LocalizationManager.Instance.GetLocalizedText(shareTextID, "I just caused an atomic meltdown in #DoomsdayClicker! I'm sure everyone's fine!");

        shareType = ShareOpportunityType.DOOMSDAY;

        m_facebookShareString = textToDisplay;
        m_twitterShareString = textToDisplay;
        DoomsdayPopulator.Populate(apocalypseData, environmentData, doomsdayText, mutantText);

		ClickerGameController.Instance._clickerUIController.BlockInput();
   		Flash.SetActive(true);

		StartCoroutine (DoScreenShot());

	}

    private bool CheckGetSocialAvailable()
    {
        return true;
    }

   

    private IEnumerator DoScreenShot()
    {
        // we should only read the screen buffer after rendering is complete
        yield return new WaitForSeconds(0.2f);

        // Hiding Flash before the frame finishes rendering keeps it out of the captured pixels,
        // while the 0.2 second wait leaves it on screen briefly first.
        Flash.SetActive(false);

        yield return new WaitForEndOfFrame();


        Vector3[] corners = new Vector3[4];

        // GetWorldCorners fills the array clockwise from bottom-left, so index 0 is bottom-left
        // and index 2 is top-right.
        ScreenShotZone.GetWorldCorners(corners);

        // Get the bottom left and top right corners
        Vector2 min = RectTransformUtility.WorldToScreenPoint(Canvas.worldCamera, corners[0]);
        Vector2 max = RectTransformUtility.WorldToScreenPoint(Canvas.worldCamera, corners[2]);

        // Min and Abs keep the rect valid even if the projected corners come out swapped. With min
        // (100, 200) and max (500, 900), the rect starts at (100, 200) and is 400 by 700 pixels.
        Vector3 difference = max - min;

        // create a Rect
        Rect captureRect = new Rect(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y),
                              Mathf.Abs(difference.x), Mathf.Abs(difference.y));


        // The cast truncates, so a width of 400.6 pixels becomes 400.
        int nWidth = (int)captureRect.width;
        int nHeight = (int)captureRect.height;

        Debug.Log(string.Format("Screenshot: <{0}, {1}, {2}, {3}>", nWidth, nHeight, Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y)));

        // Take screen shot

        textureToShare = new Texture2D(nWidth, nHeight, TextureFormat.RGB24, false);

        // ReadPixels writes the capture rect into the texture starting at its bottom-left corner;
        // Apply uploads the change.
        textureToShare.ReadPixels(captureRect, 0, 0);

        textureToShare.Apply();

        // When this flag is set, the capture is turned a quarter turn clockwise and the texture's
        // width and height swap.
        if (Rotate2Landscape)
        {
            
            // Rotate temp image package
            
            Color32[] pixels = textureToShare.GetPixels32();
            Color32[] rotatedPixels = new Color32[pixels.Length];
            
            for (int i = 0; i < nWidth; ++i)
            {
                for (int j = 0; j < nHeight; ++j)
                {
                    
                    // Source pixel (i, j), stored row by row at i + nWidth * j, moves to column j
                    // and row nWidth - 1 - i of an image nHeight wide. For a 3 by 2 capture, pixel
                    // (0, 0) goes to index 4, the top-left of the 2 by 3 result, and pixel (2, 1)
                    // at index 5 goes to index 1.
                    rotatedPixels[j + nHeight * (nWidth - i - 1)] = pixels[i + nWidth * j];
                }
            }
            
            // Convert image package to Texture2D
            Destroy(textureToShare);
            textureToShare = new Texture2D(nHeight, nWidth, TextureFormat.RGB24, false);
            textureToShare.SetPixels32(rotatedPixels);
        }

        // On the rotated path, this Apply is what uploads the pixels set by SetPixels32.
        textureToShare.Apply();

        DoGetSocialShare();

        // The texture already holds the image, so the overlay, input block and populators are
        // reset right after the popup opens.
        HideShareScreen();
        
    }

    

  
 
    private void DoGetSocialShare()
    {
        GetSocialPopup.Instance.LaunchPopup(textureToShare);
    }

    public void ShareWith(string destination)
    {
        AdvertisingManager.mLog("ShareWith");

        string reportType = string.Empty;
        string templateName = string.Empty;

        if (shareType == ShareOpportunityType.DOOMSDAY)
        {
            reportType = "DOOMSDAY";
            templateName = "Share Doomsday";
        }
        else if (shareType == ShareOpportunityType.FRIEND_COMPARER)
        {
            reportType = "FRIEND_COMPARE";
            templateName = "Share Friend";
        }
        else if (shareType == ShareOpportunityType.NEW_ROOMIE)
        {
            reportType = "NEW_ROOMIE";
            templateName = "Share Roomie";
        }
        else if (shareType == ShareOpportunityType.SPACE_INVITER)
        {
            reportType = "FRIEND_INVITE";
        }

        ClickerAnalytics.Instance.ReportSocialShare(destination, reportType);

        // Invites get a report type but no template name, so they skip the call-to-action event.
        if (templateName != string.Empty)
        {
            ClickerAnalytics.Instance.ReportCTAEvent(false, templateName, "Social", "Share");
        }

        string shareText = LocalizationManager.Instance.GetLocalizedText("Dialog_FB_INVITE_Message", "Come and join me!");
        
        // textureToShare holds whatever the last capture or invite load left there.
        SocialSharing.ShareTexture(new SocialSharing.ScreenshotShareInfo 
            {
                FacebookShareText = m_facebookShareString,
                TwitterShareText = m_facebookShareString,
                ShareLink = Links.Share()
            }, 
            textureToShare
        );
    }
    

	private void OnPermissionsReturned(bool allowed)
	{
        PermissionsManager.PermissionsRequestReturned -= OnPermissionsReturned;
		if(allowed)
		{
			DoGetSocialShare();
       }
		else
		{
			PlayerPrefs.SetString("hasDeniedPermissionsBefore", "True");
		}
		HideShareScreen();
	}



    public void OnPostFailed(string error)
    {
        Debug.Log("Social Share Error:" + error);
    }

    public void OnPostSent(string channel)
    {
        Debug.Log("Social Share Finished");
    }

	/// <summary>
	/// This runs after each capture and again through Clear when the popup closes. It resets the
	/// overlay, input and all three populators, whichever one was used.
	/// </summary>
	public void HideShareScreen()
	{
		Darkenator.SetActive(false);
        ClickerGameController.Instance._clickerUIController.UnblockInput();

        DoomsdayPopulator.Clear();
        FriendPopulator.Clear();
        RoomiePopulator.Clear();
        
        if (OnShareComplete != null)
        {
            OnShareComplete();
        }
    }

    public void SetSharedApocalypseIndex(int index)
    {
        m_apocalypseIndex = index;
    }

    public void Clear()
    {
        HideShareScreen();
    }
}
