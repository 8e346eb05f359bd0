/*
 * Tracks the social login state and builds a table of friends' public progress. Start subscribes
 * to the user service's login and friend-update events. A friend update collects friend ids and
 * fetches their public states. ProcessPublicUserStates and ParsePublicUserState then fill
 * friendsData and narrow ValidFriendPCubedID to friends with a Facebook link and complete data.
 * Pictures for the player and for friends are requested through the Facebook Graph API and stored
 * in callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Facebook.MiniJSON;
using Facebook.Unity;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using MelriLor.Core;

public class OddballSocialManager :  MonoBehaviour
{
	public class FacebookFriend
	{

		public int doomsday { get; set; }

		public double mutants{ get; set;}

		public double lifetimeEarnings{ get; set;}


		public string username;

		public Texture2D icon;

		public string facebookID{ get; set;}
	}

	private static OddballSocialManager s_instance;

	public static OddballSocialManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				// Looked up in the scene while unset, then cached.
				s_instance = UnityEngine.Object.FindObjectOfType<OddballSocialManager>();
			}

			return s_instance;
		}
	}

	public bool FacebookLoggedIn
	{
		get;
		private set;
	}

	public  FacebookFriend UserData 
	{
		get;
		private set;
	}

	/// <summary>
	/// Keyed by the friend's user id. Entries are overwritten per id and are not cleared between
	/// updates.
	/// </summary>
	public Dictionary<long, FacebookFriend> friendsData
	{
		get;
		private set;
	}
	private bool friendsUpdated;

	public bool FriendsUpdated
	{
		get
		{
			return friendsUpdated;
		}
		private set
		{
			friendsUpdated = value;
		}
	}
	
	
	private PCubedManager pcubed;

	public Action OnFriendsUpdated;

	public Action<bool> OnFBLoggedIn;

	[SerializeField]
	public int NumOfFriendsInvite = 20;

	/// <summary>
	/// Rebuilt on each friend update, then narrowed to the ids whose state parsed completely.
	/// </summary>
	public List<long> ValidFriendPCubedID;
	
	public string[] FriendPushMessages = {
		"Notification_Friend_01_Message",
		"Notification_Friend_02_Message",
		"Notification_Friend_03_Message"
	};

	public string[] FriendPushTitles = {
		"Notification_Friend_01_Title",
		"Notification_Friend_02_Title",
		"Notification_Friend_03_Title"
	};

	//****************************** update related events ************************
	void OnApplicationFocus (bool focus)
	{
		// pcubed is set in Start, so focus events before then do nothing; regaining focus asks the
		// user service to refresh friends.
		if (focus && pcubed != null)
		{
			pcubed.GetService<UserService>().UpdateCurrentFriends(null);
		}
	}

	public OddballSocialNotifications NotificationHandler
	{
		get;
		private set;
	}

	private void Awake ()
	{
		// Created in Awake so it exists before any Start runs.
		NotificationHandler = new OddballSocialNotifications(this);
	}


	private void Start ()
	{
		// Fetches pcubed, creates friendsData and subscribes to login changes and friend updates.
		pcubed = Singleton<TIRPCubedManager>.Instance.PCubedManager;
		friendsData = new Dictionary<long, FacebookFriend>();
		pcubed.GetService<UserService>().LoginChanged += OnPCubedLogin;
		pcubed.GetService<UserService>().FriendsUpdated += OnPCubedFriendUpdated;
	}


	private void OnPCubedLogin (User user)
	{
		// A login change counts only when the user has a "facebook" auth service. Listeners get
		// false here and true from OnPCubedLoginSuccessful, which follows the connect button.
		if (user != null && user.HasAuthService("facebook"))
		{
			FacebookLoggedIn = true;
			if (OnFBLoggedIn != null)
				OnFBLoggedIn(false);
		}
	}

	public void OnFBConnectPressed ()
	{
		if (ClickerHelpers.ShowErrorIfOffine())
		{
			return;
		}

		Singleton<TIRPCubedManager>.Instance.LoginToPCubedWithFacebook(OnPCubedLoginSuccessful);
	}

	private void OnPCubedLoginSuccessful (bool success)
	{
		if (success)
		{
			FacebookLoggedIn = true;
			StartCoroutine(OddballManager.Instance.UpdateUserState());

			if (OnFBLoggedIn != null)
			{
				OnFBLoggedIn(true);
			}
		}
		else
		{
			MessagePopup.ShowErrorMessage("Dialog_FB_CONNECT_ERROR_Message", "Dialog_FB_CONNECT_ERROR_Title");
		}
	}

	IEnumerator SetupUserData ()
	{
		// Yielding a bool only waits one frame; it does not wait for login.
		yield return FB.IsLoggedIn;
		Log.Debug("FB: Setup user Data");
		UserData = new FacebookFriend();
		// Set username
		var user = pcubed.GetService<UserService>().CurrentUser;
		UserData.username = user.Name;

		// Load user icon 
		FB.API("/me/picture?type=square&height=100&width=100", HttpMethod.GET,
		       (result) =>
		{
			// Runs when the request completes, so the icon may still be unset for a while, or set
			// to null if no texture came back.
			UserData.icon = result.Texture;
			if (result.Texture != null)
			{
				Log.Debug("FB: User Profile Image downloaded.");
			}
		});

	}

	// user friends.
	public void OnPCubedFriendUpdated (List<User> pcubedFriends)
	{
		// The player's own data is refreshed on every friend update.
		StartCoroutine(SetupUserData());
		Log.Debug("FB: number of pcubed friends: " + pcubedFriends.Count);
		
		ValidFriendPCubedID = new List<long>(); 
		foreach (User  pcubedFriend in pcubedFriends)
		{

			ValidFriendPCubedID.Add(pcubedFriend.PCubedID);
			Log.Debug("FB:friends: " + pcubedFriend.PCubedID);

		}

		// The callback runs later, and friendsData changes only there, on success.
		pcubed.GetService<PublicUserStateService>().FetchStates(ValidFriendPCubedID, (success, userstates) =>
		{
			if (success)
			{
				Log.Debug("FB: FetchStates succeeded. Number of UserStates: " + userstates.Count);
				ProcessPublicUserStates(userstates);
				// Listeners are not notified when no friend has been stored, even when the fetch
				// succeeds.
				if (friendsData.Count > 0)
				{
					Log.Debug("FB: Friend data is updated, inform managers and controllers.");
					Log.Debug("FB: Num of Friend data: "+friendsData.Count);
					// notify dependency.
					FriendCapsuleManager.Instance.OnPublicUserStateReceived();
					if (OnFriendsUpdated != null)
					{

						OnFriendsUpdated();
					}
				}
			}
			else
			{
				Log.Debug("FB: FetchStates failed.");
				MessagePopup.ShowErrorMessage("Dialog_FB_ERROR_Message", "Dialog_FB_ERROR_Title");
			}
		});

	}


	public void DownloadFriendIconByID (long id, MeshRenderer image)
	{
		// id must already be in friendsData, or the indexer throws before any request is sent.
		var currentFriend = friendsData[id];

		FB.API("/" + currentFriend.facebookID + "/picture?type=square&height=100&width=100",
		       HttpMethod.GET, (result) =>
		{
			FacebookFriend friend = friendsData[id];
			friend.icon = result.Texture;
			Log.Debug("Image");
			// The renderer's texture is replaced only inside the callback, once the picture
			// arrives.
			image.material.mainTexture = result.Texture;
		});

	}

	public void ReuqestInvitableFriends ()
	{
		if (ClickerHelpers.ShowErrorIfOffine())
		{
			return;
		}
		
		Singleton<SocialShareManager>.Instance.DoInviteShare();
	}


	private void ProcessPublicUserStates (List<PublicUserState> userstates)
	{
		var pcubedFriends = (List<User>) pcubed.GetService<UserService>().CurrentUserFriends;

		// Replaces the ids collected from the friend list with ids from the returned states.
		// Example: states for the player, a linked friend with complete data and an unlinked
		// friend leave only the linked friend's id.
		ValidFriendPCubedID.Clear();

		for (int i = 0; i < userstates.Count; i++)
		{

			PublicUserState userstate = userstates[i];
			long userId = userstate.UserID;
			ValidFriendPCubedID.Add(userId);

			User friend = pcubedFriends.Find(m => m.PCubedID == userId);

			UserAuthService service = friend != null ? friend.AllAuthServices.Find(m => m.Type == "facebook") : null;

			// The player's own state is dropped.
			if (userId == pcubed.GetService<UserService>().CurrentUser.PCubedID)
			{
				Log.Debug("FB: skip self Removed incomplete data: " + userId);

				ValidFriendPCubedID.Remove(userId);
			}
			else if (service != null)
			{
				string facebookId = service.ID;
				bool dataComplete = ParsePublicUserState(userstate.State, userId, friend.Name, facebookId);

				if (!dataComplete)
				{
					// The id leaves the list, but the partial entry stays in friendsData.
					ValidFriendPCubedID.Remove(friend.PCubedID);
				}
			}
			else
			{
				ValidFriendPCubedID.Remove(userId);
			}
		}
	}

	private bool ParsePublicUserState (string userstate, long id, string alias, string facebookId)
	{
		Dictionary<string, object> friendData = (Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize(userstate);
		if (friendData == null)
		{
			return false;
		}
		if (friendData.Count == 0)
		{
			return false;

		}

		double invest = 0;
		int doomsday = 0;
		double lifetime = 0;

		// All three keys must be present, otherwise nothing is stored and false is returned.
		bool hasData = friendData.ContainsKey("investors");
		hasData = hasData && friendData.ContainsKey("resets");
		hasData = hasData && friendData.ContainsKey("earnings");
		if (!hasData)
		{
			return false;
		}

		// Each value is cast to string, and parsing stops at the first failure. For investors
		// "12.5", resets "x" and earnings "100", mutants becomes 12.5 and doomsday and lifetime
		// stay 0. The entry is still stored, and the method returns false.
		bool dataComplete =	double.TryParse((string)friendData["investors"], out invest);
		dataComplete = dataComplete && int.TryParse((string)friendData["resets"], out doomsday);
		dataComplete = dataComplete && double.TryParse((string)friendData["earnings"], out lifetime);

		var newUser = new FacebookFriend();
		newUser.doomsday = doomsday;
		newUser.mutants = invest;
		newUser.username = alias;
		newUser.lifetimeEarnings = lifetime;
		newUser.facebookID = facebookId;

		friendsData[id] = newUser;

		Log.Debug("FB: Friend id: " + id + " investors: " + invest + " resets: " + doomsday);
		return dataComplete;
	}
	
	public bool HasFriends ()
	{
		// Also false before Start has created friendsData.
		if ((friendsData != null) && (friendsData.Count > 0))
		{
			return true;
		}
		return false;
	}
}
