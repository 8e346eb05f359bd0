/*
 * Drives login to the PCubed server service and keeps the logged-in user's credentials in
 * KeyValueStorage so later launches can sign in again. Start restores the stored PCubedID and may
 * register for push notifications, and WaitForPCubedConnection is a coroutine callers can run
 * before logging in. LoginToPCubed and LoginToPCubedWithFacebook each build a ServerTaskMachine of
 * linked server tasks and run it, and m_currentMachine keeps more than one from running at a time.
 * When a machine finishes, OnLoginTaskComplete either saves the new user's credentials or rolls
 * the stored ones back to the anonymous guid identity. After a failed Facebook sign-in it also
 * starts a fresh automatic login.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Notifications;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using MelriLor.PCubed.Tasks;
using UnityEngine;

public class TIRPCubedManager : Singleton<TIRPCubedManager>
{
    /// <summary>
    /// GetStoredUser rebuilds a user only when the type, auth ID and token keys are all present.
    /// </summary>
    private const string c_profileKeyPCubedUserType = "PCUB_user_auth_type";
    private const string c_profileKeyPCubedUserAuthID = "PCUB_user_auth_id";
    private const string c_profileKeyPCubedUserToken = "PCUB_user_auth_token";
    private const string c_profileKeyPCubedUserID = "PCUB_user_id";
    /// <summary>
    /// Holds the token of the user's guid auth service, so a non-anonymous login can fall back to
    /// the anonymous identity.
    /// </summary>
    private const string c_profileKeyPCubedAnonToken = "PCUB_user_anon_token";
    private const string c_profileKeyDeviceRegisteredForPush = "DEV_push_registered";

    [SerializeField] private MelriLor.PCubed.ConnectionConfig m_connectionConfigProduction;
    [SerializeField] private MelriLor.PCubed.ConnectionConfig m_connectionConfigTest;
    
    /// <summary>
    /// Together with m_numOnlineCheckAttempts this bounds WaitForPCubedConnection: while offline,
    /// each attempt waits at most this many seconds.
    /// </summary>
    [SerializeField]
    int m_secondsBetweenOnlineCheck;
    
    [SerializeField]
    private int                     m_numOnlineCheckAttempts;

    /// <summary>
    /// Non-null while a login machine runs. Both login methods return without calling back while it
    /// is set, and OnLoginTaskComplete clears it.
    /// </summary>
    private ServerTaskMachine       m_currentMachine;
    private RemoteConfigManager     m_remoteConfigManager;
    
    /// <summary>
    /// Looks the component up on this game object on every access, and returns null with an error
    /// logged when it is missing.
    /// </summary>
    public MelriLor.PCubed.PCubedManager        PCubedManager
    {
        get
        {
            var pCubedManager = GetComponent<MelriLor.PCubed.PCubedManager>();

            if (pCubedManager == null)
            {
                Log.Error("Please attach the PCubed Manager to this game object");
                return null;
            }

            return pCubedManager;
        }
    }
    
    public RemoteConfigManager RemoteConfigManager
    {
        get { return m_remoteConfigManager; }
    }
    
    public long PCubedID { get; private set; }
    
    public Action<bool>             OnPCubedLoggedIn;
    public Action<bool>                OnUserAuthTaskCompleted;

    void Awake()
    {
        m_remoteConfigManager = new RemoteConfigManager(this);
    }


    public void Connect()
    {
        PCubedManager.Connect(m_connectionConfigProduction);
    }
    
    public void Start()
    {
        bool hasRegistered = false;
        // Push registration runs at startup when a previous registration was recorded as true, or
        // always on Android. Because && binds tighter than ||, the stored flag is not consulted on
        // Android.
        if (KeyValueStorage.TryGetValue<bool>(c_profileKeyDeviceRegisteredForPush, out hasRegistered) && hasRegistered ||
            Application.platform == RuntimePlatform.Android)
        {
            //We do it here because we don't want to ask for access everytime we load the user as this is the initial request
            PushNotifications.Instance.RegisterDevice();
        }

        PCubedID = 0;
            
        long id = 0;            
        if (KeyValueStorage.TryGetValue<long>(c_profileKeyPCubedUserID, out id))
        {
            PCubedID = id;
        }
        
    }

	/// <summary>
	/// Finishes once the server connection exists and PCubedManager is ready, or after
	/// m_numOnlineCheckAttempts attempts. With 5 attempts and 2 seconds between checks, an offline
	/// device gives up after about 10 seconds, while an online one waits one second and then at
	/// most 5 frames.
	/// </summary>
	public IEnumerator WaitForPCubedConnection()
	{
        //Let the client go ahead before doing anything else
        if (NetworkState.CurrentState == ReachabilityState.Online)
        {
            yield return new WaitForSeconds(1.0f);
        }

        // In case we are already connected
        int currentRetry = 0;
        while (currentRetry < m_numOnlineCheckAttempts &&
               (CoreObjectManager.ServerConnection == null || !PCubedManager.IsReady))
        {
            var timeNow = Time.realtimeSinceStartup;
            var connectionCheckTimeoutTime = timeNow + m_secondsBetweenOnlineCheck;
            
            if (NetworkState.CurrentState == ReachabilityState.Online)
            {
                // While online, each attempt lasts one frame, so the attempt count rather than the
                // timeout limits the wait.
                yield return new WaitForEndOfFrame();
            }
            else
            {
                // While offline, the attempt ends early if the connection comes up, otherwise at
                // the deadline computed above.
                yield return new WaitUntil(() =>
                {
                    return (CoreObjectManager.ServerConnection != null && PCubedManager.IsReady) ||
                           Time.realtimeSinceStartup >= connectionCheckTimeoutTime;
                });
                
            }
            
            currentRetry++;
        }

        yield break;
	}


    /// <summary>
    /// Starts the automatic login with the credentials saved on this device. When the manager is
    /// not ready, failure goes to both the callback and OnPCubedLoggedIn. When a login is already
    /// running, the call returns silently and the callback is never invoked.
    /// </summary>
    public void LoginToPCubed(Action<bool> connectionSuccessfulCallback)
    {
        if (!PCubedManager.IsReady)
        {
            OnPCubedLoggedInEvent(false, connectionSuccessfulCallback);
            return;
        }

        if (m_currentMachine != null)
        {
            return;
        }
     
        // Sets the Accept-Language header from the device language before any login request is
        // sent.
        CoreObjectManager.ServerConnection.SetLanguageAcceptHeader(SystemLanguageHeaderMappings.GetHeaderStringFromSystemLanguage(Application.systemLanguage));

        User currentUser = GetStoredUser();
        Dictionary<string, object> extraVariables = null;
        if (currentUser != null)
        {
            extraVariables = new Dictionary<string, object>();
            extraVariables.Add("user", currentUser);
        }
        m_currentMachine = CreateAutoLogin(OnUserAuthTaskCompleted);
        m_currentMachine.Begin((machine) =>
            {
                // Runs before the caller's callback, so the credentials are already saved or
                // reverted and the machine slot is free when the callback fires.
                OnLoginTaskComplete(machine, false);
                
                if (connectionSuccessfulCallback != null)
                {
                    connectionSuccessfulCallback(machine.TaskResult == ServerTaskMachine.Result.Success);
                }
            },
            extraVariables);
    }

    /// <summary>
    /// Finishes either login flow. Clearing m_currentMachine first matters, because the anonymous
    /// re-login below calls LoginToPCubed, which would otherwise return at once.
    /// </summary>
    void OnLoginTaskComplete(ServerTaskMachine loginMachine, bool reLoginAsAnonymousUser)
    {
        m_currentMachine = null;

        if (loginMachine.TaskResult == ServerTaskMachine.Result.Success)
        {
            WriteUserCredentials(CoreObjectManager.ServiceManager.GetService<UserService>().CurrentUser);
        }
        else
        {
            // After a failure the stored credentials are rolled back to the anonymous identity.
            // The stored user's guid auth service is used if it has one, else the cached anonymous
            // token as both ID and token; if neither exists, all credential keys are removed.
            User user = GetStoredUser();

            if (user != null)
            {
                UserAuthService authService = user.AllAuthServices.Find((uas) => uas.Type == "guid");
                if (authService != null)
                {
                    WriteUserCredentials(authService.Type, authService.ID, authService.Token, user.PCubedID);
                }
                else
                {
                    string anonToken = (string)KeyValueStorage.GetValue(c_profileKeyPCubedAnonToken, string.Empty);
                    if (string.IsNullOrEmpty(anonToken))
                    {
                        KeyValueStorage.Remove(c_profileKeyPCubedUserType);
                        KeyValueStorage.Remove(c_profileKeyPCubedUserAuthID);
                        KeyValueStorage.Remove(c_profileKeyPCubedUserToken);
                        KeyValueStorage.Remove(c_profileKeyPCubedUserID);
                    }
                    else
                    {
                        WriteUserCredentials("guid", anonToken, anonToken, user.PCubedID);
                    }
                }
            }

            // Only the Facebook flow passes true. If an authenticated anonymous user is still
            // logged in, its credentials are saved and no new login starts. Otherwise the user is
            // logged out and the automatic login runs again.
            if (reLoginAsAnonymousUser)
            {
                if (PCubedManager != null && PCubedManager.GetService<UserService>() != null)
                {
                    User currentLoggedInUser = PCubedManager.GetService<UserService>().CurrentUser;
                    // CurrentUser is null when nobody is logged in (the start's login had failed);
                    // that case takes the logout branch, so the re-login below still runs.
                    if (currentLoggedInUser != null && currentLoggedInUser.IsAuthenticated && currentLoggedInUser.IsAnonymous)
                    {
                        WriteUserCredentials(currentLoggedInUser);
                        KeyValueStorage.Flush();
                        return;
                    }
                    else
                    {
                        PCubedManager.GetService<UserService>().Logout();
                    }
                }

                LoginToPCubed(null);
            }

            KeyValueStorage.Flush();
        }
    }

    /// <summary>
    /// Signs in through the facebook service. Unlike LoginToPCubed, the running-machine check comes
    /// before the readiness check, so while a machine runs the call returns silently even when the
    /// manager is not ready.
    /// </summary>
    public void LoginToPCubedWithFacebook(Action<bool> connectionSuccessfulCallback)
    {

        if (m_currentMachine != null)
        {
            return;
        }

        if (!PCubedManager.IsReady)
        {
            OnPCubedLoggedInEvent(false, connectionSuccessfulCallback);
            return;
        }

        m_currentMachine = CreateSignInWith(OnUserAuthTaskCompleted);
        m_currentMachine.Begin((machine) =>
            {
                OnLoginTaskComplete(machine, true);
                
                if (connectionSuccessfulCallback != null)
                {
                    connectionSuccessfulCallback(machine.TaskResult == ServerTaskMachine.Result.Success);
                }
            },
            new Dictionary<string, object>() { {"service", "facebook" } });
    }

    private void OnPCubedLoggedInEvent(bool success, Action<bool> connectionSuccessfulCallback)
    {
        if (connectionSuccessfulCallback != null)
        {
            connectionSuccessfulCallback(success);
        }

        if (OnPCubedLoggedIn != null)
        {
            OnPCubedLoggedIn(success);
        }
    }

    public void RegisterForPushNotifications()
    {
        PushNotifications.Instance.RegisterDevice();
    }

    /// <summary>
    /// Rebuilds the user from stored credentials, with PCubedID defaulting to 0 when its key is
    /// missing. A non-anonymous user with no guid auth service gets one built from the cached
    /// anonymous token, so a later rollback can still find it.
    /// </summary>
    User GetStoredUser()
    {
        User user = null;

        if (KeyValueStorage.Contains(c_profileKeyPCubedUserType) &&
            KeyValueStorage.Contains(c_profileKeyPCubedUserToken) &&
            KeyValueStorage.Contains(c_profileKeyPCubedUserAuthID))
        {
            user = new User(
                    (string)KeyValueStorage.GetValue(c_profileKeyPCubedUserType, ""),
                    (string)KeyValueStorage.GetValue(c_profileKeyPCubedUserAuthID, ""),
                    (string)KeyValueStorage.GetValue(c_profileKeyPCubedUserToken, ""));
            user.PCubedID = (long)KeyValueStorage.GetValue(c_profileKeyPCubedUserID, 0L);

            if (!user.IsAnonymous)
            {
                UserAuthService authService = user.AllAuthServices.Find((uas) => uas.Type == "guid");
                if (authService == null && KeyValueStorage.Contains(c_profileKeyPCubedAnonToken))
                {
                    string token = (string)KeyValueStorage.GetValue(c_profileKeyPCubedAnonToken, string.Empty);
                    user.AllAuthServices.Add(new UserAuthService() { ID = token, Type = "guid", Token = token });
                }
            }

            LogUserInfo(user);
        }

        return user;
    }

    /// <summary>
    /// Saves the user's primary auth service as the stored credentials, updates PCubedID and
    /// flushes storage. For a non-anonymous user it also caches the guid service's token, which
    /// GetStoredUser and OnLoginTaskComplete use to return to the anonymous identity.
    /// </summary>
    void WriteUserCredentials(User user)
    {
        UserAuthService authService = user.PrimaryAuthService;
        if (user != null)
        {
            WriteUserCredentials(authService.Type, authService.ID, authService.Token, user.PCubedID);
            PCubedID = user.PCubedID;
            if (!user.IsAnonymous)
            {
                //Cache anon token in case we need to revert.
                UserAuthService anonGuidAuthService = user.AllAuthServices.Find((uas) => uas.Type == "guid");
                if (anonGuidAuthService != null)
                {
                    KeyValueStorage.SetValue(c_profileKeyPCubedAnonToken, anonGuidAuthService.Token);
                }
            }
            LogUserInfo(user);
        }
        KeyValueStorage.Flush();
    }

    /// <summary>
    /// Writes the four credential keys without flushing; callers flush afterward.
    /// </summary>
    void WriteUserCredentials(string type, string id, string token, long pcubedID)
    {
        KeyValueStorage.SetValue(c_profileKeyPCubedUserType, type);
        KeyValueStorage.SetValue(c_profileKeyPCubedUserAuthID, id);
        KeyValueStorage.SetValue(c_profileKeyPCubedUserToken, token);
        KeyValueStorage.SetValue(c_profileKeyPCubedUserID, pcubedID);
    }

    void LogUserInfo(User user)
    {
        if (user == null)
        {
            return;
        }

        string log = string.Format("FB:PCubed | LoggedIn as - Alias:{0}, PrimAuthType:{1}, IsAnon:{2}, IsAuth:{3}, PCubedID: {4}", user.Alias, user.PrimaryAuthService.Type,
                user.IsAnonymous.ToString(), user.IsAuthenticated.ToString(), user.PCubedID.ToString());

        Log.Debug(log);
    }

    /// <summary>
    /// Builds the automatic-login chain, where LinkServerTask takes a task and two follow-ups,
    /// either of which may be null. getUserTask leads to loginTask, and loginTask's second
    /// follow-up is checkTokenFailedTask, which leads to userAuthTask and then to newLoginTask.
    /// </summary>
    static ServerTaskMachine CreateAutoLogin(Action<bool> onUserAuthFinishedCallback)
    {
        ServerTaskMachine taskMachine = new ServerTaskMachine();

        UserGetUserForAutoLoginTask getUserTask = new UserGetUserForAutoLoginTask();
        UserLoginTask loginTask = new UserLoginTask();
        UserLoginCheckTokenFailureTask checkTokenFailedTask = new UserLoginCheckTokenFailureTask();
        UserAuthTask userAuthTask = new UserAuthTaskWithCallback(onUserAuthFinishedCallback);
        UserLoginTask newLoginTask = new UserLoginTask();

        taskMachine.AddServerTasks(getUserTask, userAuthTask, loginTask, checkTokenFailedTask, newLoginTask);

        taskMachine.LinkServerTask(getUserTask, loginTask, null);
        taskMachine.LinkServerTask(loginTask, null, checkTokenFailedTask);
        taskMachine.LinkServerTask(checkTokenFailedTask, userAuthTask, null);
        taskMachine.LinkServerTask(userAuthTask, newLoginTask, null);

        return taskMachine;
    }

    /// <summary>
    /// Builds the sign-in chain used for the facebook service. userAuthTask leads to loginTask,
    /// whose second follow-up is isAnonLoggedIn. That task leads to upgradeUserTask or
    /// createAuthUserTask, and createAuthUserTask leads to newLoginTask.
    /// </summary>
    static ServerTaskMachine CreateSignInWith(Action<bool> onUserAuthFinishedCallback)
    {
        ServerTaskMachine taskMachine = new ServerTaskMachine();

        UserAuthTask userAuthTask = new UserAuthTaskWithCallback(onUserAuthFinishedCallback);
        UserLoginTask loginTask = new UserLoginTask();
        UserIsAnonymousUserLoggedIn isAnonLoggedIn = new UserIsAnonymousUserLoggedIn();
        UserUpgradeUserTask upgradeUserTask = new UserUpgradeUserTask();
        UserLoginCreateAuthenticatedUserTask createAuthUserTask = new UserLoginCreateAuthenticatedUserTask();
        UserLoginTask newLoginTask = new UserLoginTask();

        taskMachine.AddServerTasks(
                userAuthTask, 
                loginTask, 
                isAnonLoggedIn, 
                upgradeUserTask, 
                createAuthUserTask, 
                newLoginTask);

        taskMachine.LinkServerTask(userAuthTask, loginTask, null);
        taskMachine.LinkServerTask(loginTask, null, isAnonLoggedIn);
        taskMachine.LinkServerTask(isAnonLoggedIn, upgradeUserTask, createAuthUserTask);
        taskMachine.LinkServerTask(createAuthUserTask, newLoginTask, null);


        return taskMachine;
    }
}
