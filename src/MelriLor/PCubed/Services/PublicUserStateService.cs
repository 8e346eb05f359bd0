/*
 * Caches short public state strings by user ID and exchanges them with the backend. Setting posts
 * the current user's string and, on success, writes it into the cache. Fetching asks for a list of
 * IDs without needing a session and refreshes each well-formed entry found in the reply. Every
 * cache write stamps the entry with the real time since startup, so callers can judge its age
 * through TimeSinceLastRead.
 */
using System;
using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
	public class PublicUserState
	{
		public long UserID;

		public string State;

		public float LastReadTime;

		/// <summary>
		/// Uses Unity's real-time clock since startup, so the age keeps counting while the game is
		/// paused or time-scaled.
		/// </summary>
		public float TimeSinceLastRead => UnityEngine.Time.realtimeSinceStartup - LastReadTime;

		public override string ToString()
		{
			return $"[PublicUserState: UserID={UserID}, State={State}, TimeSinceLastRead={TimeSinceLastRead}]";
		}
	}

	public class PublicUserStateService : OnlineService
	{
		private UserService m_userService;

		/// <summary>
		/// Entries are created on their first update and never removed, so GetState returns null
		/// only for IDs not yet seen.
		/// </summary>
		private Dictionary<long, PublicUserState> m_states = new Dictionary<long, PublicUserState>();

		public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);
			m_userService = serviceManager.GetService<UserService>();
		}

		public PublicUserState GetState(long userID)
		{
			if (m_states.TryGetValue(userID, out PublicUserState value))
			{
				return value;
			}
			return null;
		}

		public PublicUserState GetCurrentUserState()
		{
			if (m_userService != null && m_userService.CurrentUser != null)
			{
				return GetState(m_userService.CurrentUser.PCubedID);
			}
			return null;
		}

		/// <summary>
		/// The cache is updated only once the backend reports success, under the user the request
		/// was sent for.
		/// </summary>
		public AsyncPCubedOperation<bool> SetCurrentUserState(string newUserState, Action<bool> onCompleteCallback = null)
		{
			Request req = new Request("/public/user/state/update", m_userService.CurrentUser);
			AsyncPCubedOperation<bool> op = new AsyncPCubedOperation<bool>(req);
			req.SetArgument("state", newUserState);
			req.SetCompleteCallback(delegate(Request r)
			{
				OnStateSent(r, r.User.PCubedID, newUserState, op, onCompleteCallback);
			});
			m_requestManager.SendRequest(req);
			return op;
		}

		public AsyncPCubedOperation<List<PublicUserState>> FetchCurrentUserState(Action<bool, List<PublicUserState>> onStateRetrieved = null)
		{
			// Returns null instead of an operation when there is no current user, so callers must
			// check before waiting on it.
			if (m_userService != null && m_userService.CurrentUser != null)
			{
				List<long> userIDs = new List<long>();
				userIDs.Add(m_userService.CurrentUser.PCubedID);
				return FetchStates(userIDs, onStateRetrieved);
			}
			return null;
		}

		public AsyncPCubedOperation<List<PublicUserState>> FetchStates(List<long> userIDs, Action<bool, List<PublicUserState>> onStatesRetrieved = null)
		{
			Request req = new Request("/public/user/state/get")
			{
				RequiresSession = false
			};
			AsyncPCubedOperation<List<PublicUserState>> op = new AsyncPCubedOperation<List<PublicUserState>>(req);
			req.SetArgument("users", userIDs);
			req.SetCompleteCallback(delegate(Request r)
			{
				OnStatesFetched(r, op, onStatesRetrieved);
			});
			m_requestManager.SendRequest(req);
			return op;
		}

		private void OnStateSent(Request request, long pCubedID, string newUserState, AsyncPCubedOperation<bool> op, Action<bool> onCompleteCallback)
		{
			if (request.IsSuccessful)
			{
				UpdateState(pCubedID, newUserState);
			}
			op.Complete(request.IsSuccessful);
			if (onCompleteCallback != null)
			{
				onCompleteCallback(request.IsSuccessful);
			}
		}

		private void OnStatesFetched(Request request, AsyncPCubedOperation<List<PublicUserState>> op, Action<bool, List<PublicUserState>> onStatesRetrieved)
		{
			// A failed request yields a null list. A successful one yields a list that is empty
			// when the states node is missing and holds only entries that have both an id and a
			// string state.
			List<PublicUserState> list = null;
			if (request.IsSuccessful)
			{
				list = new List<PublicUserState>();
				if (Helpers.TryGetTypedValue(request.ResponseData, "states", out IList<object> stateNodes))
				{
					for (int i = 0; i < stateNodes.Count; i++)
					{
						IDictionary<string, object> dictionary = stateNodes[i] as IDictionary<string, object>;
						if (dictionary != null && Helpers.TryGetTypedValue(dictionary, "id", out long userId) && Helpers.TryGetTypedValue(dictionary, "state", out string state))
						{
							list.Add(UpdateState(userId, state));
						}
					}
				}
			}
			// Here the callback runs before the operation completes, which is the reverse of the
			// order in OnStateSent.
			if (onStatesRetrieved != null)
			{
				onStatesRetrieved(request.IsSuccessful, list);
			}
			op.Complete(list);
		}

		private PublicUserState UpdateState(long userID, string state)
		{
			// An existing object is updated in place, so references returned earlier see the new
			// state and read time.
			if (!m_states.TryGetValue(userID, out PublicUserState userState))
			{
				userState = new PublicUserState();
				userState.UserID = userID;
				m_states[userID] = userState;
			}
			userState.LastReadTime = UnityEngine.Time.realtimeSinceStartup;
			userState.State = state;
			return userState;
		}
	}
}
