/*
 * Keeps a per-user dictionary of private state in memory, mirrors it to key-value storage and
 * reconciles it with the backend. Three revision counters (memory, disc and server-confirmed)
 * track how far local edits have travelled. Setters bump the memory revision,
 * StoreLocalDataLocally brings disc up to memory, and a successful update confirms the disc
 * revision that was sent. Synchronise loads from the server when all three agree or when forced,
 * and otherwise pushes local data. A mismatch leaves the server's copy in ServerData and a
 * conflicted state until Resolve is called. Start must run first, because it looks up the user
 * service and loads the stored copy.
 */
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Storage;

namespace MelriLor.PCubed.Services
{
	public class PrivateUserStateService : OnlineService
	{
		/// <summary>
		/// Receives the same values that the operation's SynchroniseResult carries.
		/// </summary>
		public delegate void SynchroniseFinished(bool success, SyncState currentSyncState, Dictionary<string, object> localData, Dictionary<string, object> serverData);

		/// <summary>
		/// ConflictedLocal is set after a load whose server version differs from the local key;
		/// ConflictedServer is set when an update reply carries a conflict node instead of a new
		/// version.
		/// </summary>
		public enum SyncState
		{
			LocalOnly,
			UpToDate,
			ConflictedLocal,
			ConflictedServer
		}

		public enum ResolveChoice
		{
			Client,
			Server
		}

		public class SynchroniseResult
		{
			public bool Success;
			public SyncState SyncState;
			public Dictionary<string, object> LocalData;
			public Dictionary<string, object> ServerData;
		}

		private Dictionary<string, object> m_localUserState = new Dictionary<string, object>();

		/// <summary>
		/// Filled only when a read or an update reports a conflict, and cleared by Resolve with
		/// Server.
		/// </summary>
		private Dictionary<string, object> m_serverUserState;

		private string m_localUserStateKey = string.Empty;

		private string m_serverUserStateKey = string.Empty;

		private UserService m_userService;

		private bool m_autoAcceptRemoteWhenDataSynced = true;

		/// <summary>
		/// Memory runs at most one ahead of disc, because setters bump it only while the two are
		/// equal, and a store that writes data copies memory into disc. When all three revisions
		/// are equal, nothing is waiting to be written or sent.
		/// </summary>
		private int m_dataRevisionInMemory;

		private int m_dataRevisionOnDisc;

		private int m_dataRevisionConfirmedServer;

		private const string LoadURL = "/user/state/load";

		private const string UpdateURL = "/user/state/update";

		private const string ResolveURL = "/user/state/resolve";

		private const string StorageCurrentDataKey = "pcub:us:curr";

		private const string StorageCurrentDataVersionKey = "pcub:us:ver";

		private const string StorageCurrentSyncKey = "pcub:us:synced";

		public SyncState CurrentSyncState { get; private set; }

		public Dictionary<string, object> LocalData => m_localUserState;

		public string LocalDataKey => m_localUserStateKey;

		public Dictionary<string, object> ServerData => m_serverUserState;

		private bool AllDataRevisionsSynced => m_dataRevisionOnDisc == m_dataRevisionInMemory && m_dataRevisionOnDisc == m_dataRevisionConfirmedServer;

		private bool IsLocalUserStateEmpty => m_localUserState == null || m_localUserState.Count == 0;

		public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);
			CurrentSyncState = SyncState.LocalOnly;
			m_userService = serviceManager.GetService<UserService>();
			m_localUserState.Clear();
			m_localUserStateKey = string.Empty;
			m_serverUserState = null;
			m_serverUserStateKey = string.Empty;
			// Revisions are reset before loading. A stored copy flagged as synced then comes back
			// as 0/0/0, and an unsynced one comes back as disc and memory 1 against confirmed 0,
			// which makes the next Synchronise push it.
			ResetDataRevisions();
			LoadLocalData();
		}

		public AsyncPCubedOperation<SynchroniseResult> Synchronise(SynchroniseFinished syncFinishedAction = null, bool force = false)
		{
			CurrentSyncState = SyncState.LocalOnly;
			if (force)
			{
				m_localUserState.Clear();
				m_localUserStateKey = string.Empty;
			}
			// Force clears the local copy first, so the read that follows finds the local state
			// empty and adopts the server data.
			if (force || AllDataRevisionsSynced)
			{
				Request req = new Request(LoadURL, m_userService.CurrentUser);
				AsyncPCubedOperation<SynchroniseResult> op = new AsyncPCubedOperation<SynchroniseResult>(req);
				// The lambda reads m_dataRevisionOnDisc when the response arrives, whereas
				// PerformUpdate captures the disc revision when the request is sent.
				req.SetCompleteCallback(delegate(Request r)
				{
					OnReadComplete(r, m_dataRevisionOnDisc, op, syncFinishedAction);
				});
				req.SetArgument("state", string.Empty);
				m_requestManager.SendRequest(req);
				return op;
			}
			// Unwritten or unconfirmed local edits are pushed against the local version key rather
			// than replaced by a load.
			return PerformUpdate(UpdateURL, m_localUserStateKey, syncFinishedAction);
		}

		public AsyncPCubedOperation<SynchroniseResult> Resolve(ResolveChoice resolveAction, SynchroniseFinished syncFinishedAction = null)
		{
			// Adopting the server copy forces a disc write that is marked confirmed, then
			// completes the operation at once without sending any request.
			if (resolveAction == ResolveChoice.Server)
			{
				m_localUserState = m_serverUserState;
				m_localUserStateKey = m_serverUserStateKey;
				ForceLocalWriteWithConfirmedSync();
				m_serverUserState = null;
				m_serverUserStateKey = string.Empty;
				CurrentSyncState = SyncState.UpToDate;
				AsyncPCubedOperation<SynchroniseResult> op = new AsyncPCubedOperation<SynchroniseResult>(null);
				InvokeSyncFinished(syncFinishedAction, op, success: true);
				return op;
			}
			// Choosing Client sends the local data through the resolve endpoint under the server's
			// version key.
			return PerformUpdate(ResolveURL, m_serverUserStateKey, syncFinishedAction);
		}

		public void StoreLocalDataLocally()
		{
			// The version key is written on every call and the JSON only when memory is ahead of
			// disc. The sync flag is 1 exactly when disc equals the confirmed revision.
			KeyValueStorage.SetValue(StorageCurrentDataVersionKey, m_localUserStateKey);
			if (m_dataRevisionOnDisc != m_dataRevisionInMemory)
			{
				string value = JSON.Serialise(m_localUserState, do_pretty_print: false, is_nested: false);
				KeyValueStorage.SetValue(StorageCurrentDataKey, value);
				m_dataRevisionOnDisc = m_dataRevisionInMemory;
			}
			KeyValueStorage.SetValue(StorageCurrentSyncKey, (m_dataRevisionOnDisc != m_dataRevisionConfirmedServer) ? 0 : 1);
			KeyValueStorage.Flush();
		}

		public void SetUserStateData(string key, object value)
		{
			m_localUserState[key] = value;
			// Two edits before a store both leave memory at disc+1; for example, with 0/0/0 two
			// calls leave memory at 1.
			if (m_dataRevisionInMemory == m_dataRevisionOnDisc)
			{
				m_dataRevisionInMemory++;
			}
		}

		public object GetUserStateData(string key)
		{
			object result = null;
			if (m_localUserState.TryGetValue(key, out result))
			{
				return result;
			}
			return null;
		}

		public void DeleteUserStateData(string key)
		{
			m_localUserState.Remove(key);
			if (m_dataRevisionInMemory == m_dataRevisionOnDisc)
			{
				m_dataRevisionInMemory++;
			}
		}

		private void OnReadComplete(Request request, int discRevisionPriorToRead, AsyncPCubedOperation<SynchroniseResult> op, SynchroniseFinished syncFinishedAction)
		{
			if (!request.IsSuccessful)
			{
				InvokeSyncFinished(syncFinishedAction, op, success: false);
				return;
			}
			if (!Helpers.TryGetTypedValue(request.ResponseData, "state", out Dictionary<string, object> stateNode) || !Helpers.TryGetTypedValue(stateNode, "version", out string version) || !Helpers.TryGetTypedValue(stateNode, "data", out Dictionary<string, object> stateData))
			{
				// With no state object the read fails; an incomplete one is judged by the local copy.
				if (stateNode == null)
				{
					InvokeSyncFinished(syncFinishedAction, op, success: false);
				}
				else if (IsLocalUserStateEmpty)
				{
					CurrentSyncState = SyncState.UpToDate;
					InvokeSyncFinished(syncFinishedAction, op, success: true);
				}
				else
				{
					CurrentSyncState = SyncState.ConflictedLocal;
					InvokeSyncFinished(syncFinishedAction, op, success: false);
				}
			}
			else if (IsLocalUserStateEmpty || GetRemoteDataChangedButShouldAutoAccept(discRevisionPriorToRead))
			{
				m_localUserStateKey = version;
				m_localUserState = stateData;
				ResetDataRevisions();
				ForceLocalWriteWithConfirmedSync();
				CurrentSyncState = SyncState.UpToDate;
				InvokeSyncFinished(syncFinishedAction, op, success: true);
			}
			else if (version == m_localUserStateKey)
			{
				CurrentSyncState = SyncState.UpToDate;
				InvokeSyncFinished(syncFinishedAction, op, success: true);
			}
			else
			{
				// Otherwise the server copy is kept aside for Resolve and the read reports
				// failure.
				m_serverUserStateKey = version;
				m_serverUserState = stateData;
				CurrentSyncState = SyncState.ConflictedLocal;
				InvokeSyncFinished(syncFinishedAction, op, success: false);
			}
		}

		private void OnWriteComplete(Request request, int discRevisionPriorToWrite, AsyncPCubedOperation<SynchroniseResult> op, SynchroniseFinished syncFinishedAction)
		{
			// A reply for a disc revision that is already confirmed completes the operation with
			// null and skips both the callback and all state changes; for example, sent 1 with
			// confirmed already 1.
			if (discRevisionPriorToWrite <= m_dataRevisionConfirmedServer)
			{
				op.Complete(null);
			}
			else if (!request.IsSuccessful)
			{
				CurrentSyncState = SyncState.LocalOnly;
				InvokeSyncFinished(syncFinishedAction, op, success: false);
			}
			else if (Helpers.TryGetTypedValue(request.ResponseData, "state", out Dictionary<string, object> stateNode) && Helpers.TryGetTypedValue(stateNode, "version", out string version))
			{
				m_localUserStateKey = version;
				// Confirms the revision that was on disc when the update was sent, so edits made
				// later stay unconfirmed.
				m_dataRevisionConfirmedServer = discRevisionPriorToWrite;
				StoreLocalDataLocally();
				CurrentSyncState = SyncState.UpToDate;
				InvokeSyncFinished(syncFinishedAction, op, success: true);
			}
			else
			{
				// A state node without a version is treated as a conflict, and the server copy and
				// key are taken from the conflict node for Resolve.
				Helpers.TryGetTypedValue(request.ResponseData, "conflict", out Dictionary<string, object> conflictNode);
				Helpers.TryGetTypedValue(conflictNode, "version", out version);
				Helpers.TryGetTypedValue(conflictNode, "data", out Dictionary<string, object> conflictData);
				m_serverUserStateKey = version;
				m_serverUserState = conflictData;
				CurrentSyncState = SyncState.ConflictedServer;
				InvokeSyncFinished(syncFinishedAction, op, success: false);
			}
		}

		private void ResetDataRevisions()
		{
			m_dataRevisionConfirmedServer = 0;
			m_dataRevisionInMemory = 0;
			m_dataRevisionOnDisc = 0;
		}

		/// <summary>
		/// Setting memory to disc+1 makes StoreLocalDataLocally write the JSON, and matching
		/// confirmed to memory makes the stored sync flag 1. Starting from 0/0/0, this ends with
		/// all three revisions at 1.
		/// </summary>
		private void ForceLocalWriteWithConfirmedSync()
		{
			m_dataRevisionInMemory = m_dataRevisionOnDisc + 1;
			m_dataRevisionConfirmedServer = m_dataRevisionInMemory;
			StoreLocalDataLocally();
		}

		private AsyncPCubedOperation<SynchroniseResult> PerformUpdate(string url, string dataKey, SynchroniseFinished syncFinishedAction)
		{
			// Storing first brings disc up to memory, so the captured revision names exactly the
			// data being sent. Edits made while the request is out raise memory past it and stay
			// unconfirmed.
			StoreLocalDataLocally();
			int discRevisionSent = m_dataRevisionOnDisc;
			Request req = new Request(url, m_userService.CurrentUser);
			AsyncPCubedOperation<SynchroniseResult> op = new AsyncPCubedOperation<SynchroniseResult>(null);
			req.SetCompleteCallback(delegate(Request r)
			{
				OnWriteComplete(r, discRevisionSent, op, syncFinishedAction);
			});
			req.SetArgument("state", new Dictionary<string, object>
			{
				{
					"version",
					dataKey
				},
				{
					"data",
					m_localUserState
				}
			});
			m_requestManager.SendRequest(req);
			return op;
		}

		private void LoadLocalData()
		{
			// Missing keys fall back to an empty string and 0, so a stored copy without a sync
			// flag counts as unsynced.
			string storedVersion = (string)KeyValueStorage.GetValue(StorageCurrentDataVersionKey, string.Empty);
			int storedSynced = (int)KeyValueStorage.GetValue(StorageCurrentSyncKey, 0);
			string storedJson = (string)KeyValueStorage.GetValue(StorageCurrentDataKey, string.Empty);
			if (!string.IsNullOrEmpty(storedJson))
			{
				m_localUserStateKey = storedVersion;
				m_dataRevisionOnDisc = ((storedSynced == 1) ? 0 : 1);
				m_dataRevisionInMemory = m_dataRevisionOnDisc;
				// Stored JSON that is not an object yields a null local state, which
				// IsLocalUserStateEmpty treats as empty.
				m_localUserState = (JSON.Deserialise(storedJson) as Dictionary<string, object>);
			}
		}

		private void InvokeSyncFinished(SynchroniseFinished syncFinishedAction, AsyncPCubedOperation<SynchroniseResult> op, bool success)
		{
			SynchroniseResult data = new SynchroniseResult();
			data.Success = success;
			data.SyncState = CurrentSyncState;
			data.LocalData = m_localUserState;
			data.ServerData = m_serverUserState;
			// The operation completes before the callback runs, and both see the same state and
			// dictionaries.
			op.Complete(data);
			if (syncFinishedAction != null)
			{
				syncFinishedAction(success, CurrentSyncState, m_localUserState, m_serverUserState);
			}
		}

		private bool GetRemoteDataChangedButShouldAutoAccept(int discRevisionPriorToRead)
		{
			// Besides the flag, auto-accept needs the stored server key to differ from the local
			// key, the disc revision passed in to equal memory, and all three revisions to agree,
			// meaning no local edit is pending.
			return m_autoAcceptRemoteWhenDataSynced && m_serverUserStateKey != m_localUserStateKey && discRevisionPriorToRead == m_dataRevisionInMemory && AllDataRevisionsSynced;
		}
	}
}
