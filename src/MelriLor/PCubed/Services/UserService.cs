/*
 * Wraps the server's user endpoints. Each public operation builds a Request for a path, attaches a
 * completion lambda, sends it through m_requestManager and returns an AsyncPCubedOperation the
 * caller can wait on. When the reply arrives, a private handler parses ResponseData, completes the
 * operation, invokes the optional callback and then raises LoginChanged, UserModified or
 * FriendsUpdated. Login, upgrade and attach replies replace the current user through
 * SetCurrentUser, which clears the cached friends and immediately requests a fresh friends list
 * for the new user. Logout clears the same state locally without contacting the server.
 */
namespace MelriLor.PCubed.Services
{
    using System;
    using System.Collections.Generic;
    using MelriLor.PCubed;

    /// <summary>
    /// Client service to perform P-CUBED user operations.
    /// </summary>
    public class UserService : OnlineService
    {
        /// <summary>
        /// A UserService callback, usually used when the caller doesn't immediately need the service.
        /// </summary>
        public delegate void UserServiceCallback(bool success, User user, RequestStatus error);

        /// <summary>
        /// A UserService list callback, usually used when the caller doesn't immediately need the service.
        /// </summary>
        public delegate void UserServiceListCallback(bool success, IList<User> users, RequestStatus error);

        /// <summary>
        /// The logged-in user, or null. IsCurrentUserAuthenticated is derived from it, and requests
        /// built with it carry this user so a reply can be matched against whoever is current when
        /// it arrives.
        /// </summary>
        private User m_currentUser;

        /// <summary>
        /// The cache is swapped for a new list on a successful friends reply, so a list handed out
        /// earlier keeps its old contents. Logout and SetCurrentUser clear this same instance in
        /// place instead, which also empties any reference callers got from CurrentUserFriends.
        /// </summary>
        private List<User> m_currentUserFriends = new List<User>();

        /// <summary>
        /// Called when the current user logs in or out.
        /// </summary>
        public event Action<User> LoginChanged = null;

        /// <summary>
        /// Called when the current user is modified. (e.g. last login time)
        /// </summary>
        public event Action<User> UserModified = null;

        /// <summary>
        /// Called when the current user's friends list changes in response to an update request.
        /// </summary>
        public event Action<List<User>> FriendsUpdated = null;

        /// <summary>
        /// Current authenticated user, null if no one is logged in.
        /// </summary>
        public User CurrentUser { get { return m_currentUser; } }

        /// <summary>
        /// Current authenticated user's friends, empty is no one is logged in.
        /// </summary>
        public IList<User> CurrentUserFriends { get { return m_currentUserFriends; } }

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="requestManager"></param>
        /// <param name="serviceManager"></param>
        public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            // Nothing user-specific is prepared here; the m_requestManager used by every operation
            // belongs to the base class.
            base.Start(requestManager, serviceManager);
        }

        /// <summary>
        /// True only when a user is set and that user reports IsAuthenticated. A user made by
        /// CreateAnonymousUser or CreateAuthenticatedUser is never stored in m_currentUser, so it
        /// does not count until a login succeeds.
        /// </summary>
        public bool IsCurrentUserAuthenticated { get { return m_currentUser != null && m_currentUser.IsAuthenticated; } }

        /// <summary>
        /// Result payload for single-user operations. User is a new, possibly unloaded User after a
        /// create, null after a failed login, upgrade or attach, and the current user after an
        /// alias change.
        /// </summary>
        public class UserOpCompleted
        {
            public bool Success;
            public User User;
            public RequestStatus RequestStatus;
        }

        /// <summary>
        /// Result payload for list operations. Users is never null: it is empty when the reply is
        /// rejected, and it can be a partial list with Success false if parsing stopped partway
        /// through.
        /// </summary>
        public class UserListOpCompleted
        {
            public bool Success;
            public IList<User> Users;
            public RequestStatus RequestStatus;
        }


        /// <summary>
        /// Updates the current user's alias (username).
        /// </summary>
        /// <param name="alias"></param>
        /// <param name="callback"></param>
        /// <returns>A Request object whose Status and ResponseData can be examined</returns>
        public AsyncPCubedOperation<UserOpCompleted> ChangeCurrentUserAlias(string alias, UserServiceCallback callback = null)
        {
            // The request carries CurrentUser, and OnModifyUserComplete writes the returned alias
            // onto whichever user is current when the reply arrives.
            Request request = new Request("/user/alias", this.CurrentUser);
            AsyncPCubedOperation<UserOpCompleted> op = new AsyncPCubedOperation<UserOpCompleted>(request);
            // The lambda captures op and callback so one shared handler can complete this
            // particular operation.
            request.SetCompleteCallback(r => { this.OnModifyUserComplete(r, op, callback); });
            request.SetArgument("alias", alias);
            m_requestManager.SendRequest(request);
            return op;
        }

        /// <summary>
        /// Updates the current user's friends list.
        /// </summary>
        /// <param name="callback"></param>
        /// <returns>A Request object whose Status and ResponseData can be examined</returns>
        public AsyncPCubedOperation<UserListOpCompleted> UpdateCurrentFriends(UserServiceListCallback callback = null)
        {
            // SetCurrentUser calls this with no callback, so that internal refresh surfaces only
            // through FriendsUpdated and CurrentUserFriends.
            Request request = new Request("/user/login/friendslist", this.CurrentUser);
            AsyncPCubedOperation<UserListOpCompleted> op = new AsyncPCubedOperation<UserListOpCompleted>(request);
            request.SetCompleteCallback(r => { this.OnUpdateFriends(r, op, callback); });
            m_requestManager.SendRequest(request);
            return op;
        }

        /// <summary>
        /// Creates an anonymous user.
        /// </summary>
        /// <param name="callback"></param>
        /// <returns>A Request object whose Status and ResponseData can be examined</returns>
        public AsyncPCubedOperation<UserOpCompleted> CreateAnonymousUser(UserServiceCallback callback)
        {
            // No user is attached and RequiresSession is cleared, so this request does not depend
            // on an existing session.
            Request request = new Request("/user/login/create");
            AsyncPCubedOperation<UserOpCompleted> op = new AsyncPCubedOperation<UserOpCompleted>(request);
            request.RequiresSession = false;
            request.SetCompleteCallback(r => { this.OnCreateComplete(r, op, callback); });
            // The login type is the literal "guid" and no token is sent; the created user comes
            // back under the "user" key of the response.
            request.SetArgument("login", new Dictionary<string, object>
            {
                { "type", "guid" }
            });
            m_requestManager.SendRequest(request);
            return op;
        }

        /// <summary>
        /// Uses the same create endpoint and handler as CreateAnonymousUser, but sends the caller's
        /// auth type and token. The created user is returned but does not become the current user.
        /// </summary>
        public AsyncPCubedOperation<UserOpCompleted> CreateAuthenticatedUser(UserServiceCallback callback, string authType, string authToken)
        {
            Request request = new Request("/user/login/create");
            AsyncPCubedOperation<UserOpCompleted> op = new AsyncPCubedOperation<UserOpCompleted>(request);
            request.RequiresSession = false;
            request.SetCompleteCallback(r => { this.OnCreateComplete(r, op, callback); });
            request.SetArgument("login", new Dictionary<string, object>
            {
                { "type", authType },
                { "token", authToken }
            });
            m_requestManager.SendRequest(request);
            return op;
        }

        /// <summary>
        /// Upgrade an anonymous user to an authenticated user.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="authType"></param>
        /// <param name="authToken"></param>
        /// <returns>A Request object whose Status and ResponseData can be examined</returns>
        public AsyncPCubedOperation<UserOpCompleted> UpgradeUser(UserServiceCallback callback, string authType, string authToken)
        {
            // Unlike the create calls, this carries the current user and leaves RequiresSession at
            // its default. A successful reply replaces the current user and raises UserModified
            // rather than LoginChanged.
            Request request = new Request("/user/login/upgrade", this.m_currentUser);
            AsyncPCubedOperation<UserOpCompleted> op = new AsyncPCubedOperation<UserOpCompleted>(request);
            request.SetCompleteCallback(r => { this.OnUpgradeComplete(r, op, callback); });
            request.SetArgument("login", new Dictionary<string, object>
            {
                { "type", authType },
                { "token", authToken }
            });
            m_requestManager.SendRequest(request);
            return op;
        }

        /// <summary>
        /// Attach a new authentication method to like facebook or google.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="authType"></param>
        /// <param name="authToken"></param>
        /// <returns></returns>
        public AsyncPCubedOperation<UserOpCompleted> AttachService(UserServiceCallback callback, string authType, string authToken)
        {
            // The result goes to OnAttachComplete, which reads the "bind" key.
            Request request = new Request("/user/login/attach", this.m_currentUser);
            AsyncPCubedOperation<UserOpCompleted> op = new AsyncPCubedOperation<UserOpCompleted>(request);
            // On success the current user is replaced by the returned one and UserModified is
            // raised, as with an upgrade.
            request.SetCompleteCallback(r => { this.OnAttachComplete(r, op, callback); });
            request.SetArgument("login", new Dictionary<string, object>
            {
                { "type", authType },
                { "token", authToken }
            });
            m_requestManager.SendRequest(request);
            return op;
            
        }


        public AsyncPCubedOperation<UserOpCompleted> Login(UserServiceCallback callback, string authType, string authToken)
        {
            // If a user is already current, it rides along with the login request; otherwise the
            // request carries no user. Either way it is sessionless, because RequiresSession is
            // cleared below.
            Request request = (m_currentUser != null) ? new Request("/user/login/login", this.m_currentUser) : new Request("/user/login/login");
            AsyncPCubedOperation<UserOpCompleted> op = new AsyncPCubedOperation<UserOpCompleted>(request);
            request.SetCompleteCallback(r => { this.OnLoginComplete(r, op, callback); });
            request.RequiresSession = false;
            // The platform field is always the literal "android", sent alongside the caller's type
            // and token.
            request.SetArgument("login", new Dictionary<string, object>
            {
                { "platform", "android" },
                { "type", authType },
                { "token", authToken }
            });
            m_requestManager.SendRequest(request);
            return op;
        }

        /// <summary>
        /// Purely local: no request is sent. LoginChanged fires with null, which lets listeners
        /// tell a logout from a login.
        /// </summary>
        public void Logout()
        {
            m_currentUser = null;
            // Clears the same list instance that CurrentUserFriends returns, so references held by
            // callers are emptied too.
            m_currentUserFriends.Clear();

            if (this.LoginChanged != null)
            {
                this.LoginChanged(m_currentUser);
            }
        }

        /// <summary>
        /// Swaps in the new user, empties the friends cache and sends the friends request at once.
        /// Callers run this before completing op, invoking the callback and raising LoginChanged or
        /// UserModified, so those listeners see an empty friends list until FriendsUpdated fires.
        /// </summary>
        private void SetCurrentUser(User user)
        {
            m_currentUser = user;
            m_currentUserFriends.Clear();
            this.UpdateCurrentFriends();
        }

        /// <summary>
        /// Never touches m_currentUser. Success mirrors request.IsSuccessful alone, and the result
        /// of Load is not consulted, so a successful reply without a "user" dictionary still
        /// reports success with a User that was not loaded.
        /// </summary>
        private void OnCreateComplete(Request request, AsyncPCubedOperation<UserOpCompleted> op, UserServiceCallback callback)
        {
            User user = new User();
            IDictionary<string, object> userData;

            if (request.IsSuccessful && request.ResponseData.TryGetTypedValue("user", out userData))
            {
                user.Load(userData);
            }

            // The operation completes before the callback runs, so code waiting on op sees the
            // result first.
            op.Complete(new UserOpCompleted { Success = request.IsSuccessful, User = user, RequestStatus = request.Status });

            if (callback != null)
            {
                callback(request.IsSuccessful, user, request.Status);
            }
        }

        /// <summary>
        /// Success requires a successful request, a "login" dictionary, and inside it both a "user"
        /// dictionary and a "session_id" string, plus user.Load returning true. If any of these is
        /// missing, control falls through to the failure path, which reports a null user.
        /// </summary>
        private void OnLoginComplete(Request request, AsyncPCubedOperation<UserOpCompleted> op, UserServiceCallback callback)
        {
            if (request != null)
            {
                // Got user information
                IDictionary<string, object> dataDict, userDict;
                string sessionID;
                if (request.IsSuccessful && request.ResponseData.TryGetTypedValue("login", out dataDict) && dataDict.TryGetTypedValue("user", out userDict) && dataDict.TryGetTypedValue("session_id", out sessionID))
                {
                    User user = new User();

                    if (user.Load(userDict))
                    {
                        // The session ID sits beside the user data in the reply, not inside it, so
                        // it is copied onto the user after Load.
                        user.SessionID = sessionID;
                        // The current user is set before op completes, so CurrentUser already
                        // returns the new user when the operation, the callback and LoginChanged
                        // listeners run.
                        this.SetCurrentUser(user);
                        op.Complete(new UserOpCompleted { Success = true, User = user, RequestStatus = request.Status });
                        
                        if (callback != null)
                        {
                            callback(true, user, request.Status);
                        }

                        if (this.LoginChanged != null)
                        {
                            this.LoginChanged(user);
                        }

                        return;
                    }
                }
            }

            // The failure path leaves the current user and friends cache as they were.
            op.Complete(new UserOpCompleted { Success = false, User = null, RequestStatus = request.Status });

            if (callback != null)
            {
                callback(false, null, request.Status);
            }
        }

        /// <summary>
        /// Parses the same "login" reply shape as OnLoginComplete. The only behavioral difference
        /// is that success raises UserModified instead of LoginChanged.
        /// </summary>
        private void OnUpgradeComplete(Request request, AsyncPCubedOperation<UserOpCompleted> op, UserServiceCallback callback)
        {
            if (request != null)
            {
                // Got user information
                IDictionary<string, object> dataDict, userDict;
                string sessionID;
                if (request.IsSuccessful && request.ResponseData.TryGetTypedValue("login", out dataDict) && dataDict.TryGetTypedValue("user", out userDict) && dataDict.TryGetTypedValue("session_id", out sessionID))
                {
                    User user = new User();

                    if (user.Load(userDict))
                    {
                        user.SessionID = sessionID;
                        this.SetCurrentUser(user);
                        op.Complete(new UserOpCompleted { Success = true, User = user, RequestStatus = request.Status });

                        if (callback != null)
                        {
                            callback(true, user, request.Status);
                        }

                        if (this.UserModified != null)
                        {
                            this.UserModified(user);
                        }

                        return;
                    }
                }
            }

            op.Complete(new UserOpCompleted { Success = false, User = null, RequestStatus = request.Status });

            if (callback != null)
            {
                callback(false, null, request.Status);
            }
        }

        /// <summary>
        /// Mirrors OnUpgradeComplete with only the outer reply key changed. Success replaces the
        /// current user and raises UserModified.
        /// </summary>
        private void OnAttachComplete(Request request, AsyncPCubedOperation<UserOpCompleted> op, UserServiceCallback callback)
        {
            if (request != null)
            {
                // Got user information
                IDictionary<string, object> dataDict, userDict;
                string sessionID;
                if (request.IsSuccessful && request.ResponseData.TryGetTypedValue("bind", out dataDict) && dataDict.TryGetTypedValue("user", out userDict) && dataDict.TryGetTypedValue("session_id", out sessionID))
                {
                    User user = new User();

                    if (user.Load(userDict))
                    {
                        user.SessionID = sessionID;
                        this.SetCurrentUser(user);
                        op.Complete(new UserOpCompleted { Success = true, User = user, RequestStatus = request.Status });

                        if (callback != null)
                        {
                            callback(true, user, request.Status);
                        }

                        if (this.UserModified != null)
                        {
                            this.UserModified(user);
                        }

                        return;
                    }
                }
            }

            op.Complete(new UserOpCompleted { Success = false, User = null, RequestStatus = request.Status });

            if (callback != null)
            {
                callback(false, null, request.Status);
            }
        }


        /// <summary>
        /// Builds a fresh list. success becomes true once the reply is accepted, then turns false
        /// at the first friend whose Load fails, which also ends the loop; entries that are not
        /// dictionaries are skipped without affecting it. Example: entries [A, 5, B] where both A
        /// and B load give two users and success true. If A loads but B fails, success is false and
        /// the list holds only A. An empty "friends" array succeeds with an empty list.
        /// </summary>
        private void OnUpdateFriends(Request request, AsyncPCubedOperation<UserListOpCompleted> op, UserServiceListCallback callback)
        {
            bool success = false;
            IList<object> friendsList;
            List<User> friends = new List<User>();
            // A reply for a user who is no longer the current one is stale and counts as failed.
            if (request.IsSuccessful && request.User == m_currentUser && request.ResponseData.TryGetTypedValue("friends", out friendsList))
            {
                success = true;

                for (int i = 0; i < friendsList.Count && success != false; i++)
                {
                    IDictionary<string, object> friendDict = friendsList[i] as IDictionary<string, object>;

                    if (friendDict != null)
                    {
                        User newFriend = new User();
                        success = newFriend.Load(friendDict);

                        if (success)
                        {
                            friends.Add(newFriend);
                        }
                    }
                }
            }

            if (success)
            {
                // Only a fully parsed list replaces the cache; after a failure the previous
                // friends stay in place.
                m_currentUserFriends = friends;
            }

            // op and the callback get the local list even on failure. FriendsUpdated gets the
            // cache, which is that same list only when parsing succeeded.
            op.Complete(new UserListOpCompleted { Success = success, Users = friends, RequestStatus = request.Status});
            if (callback != null)
            {
                callback(success, friends, request.Status);
            }

            if (success && this.FriendsUpdated != null)
            {
                this.FriendsUpdated(m_currentUserFriends);
            }
        }

        /// <summary>
        /// Success needs an "alias" string in the reply. The alias is applied to the user who is
        /// current at reply time, and then op, the callback and UserModified run in that order.
        /// </summary>
        private void OnModifyUserComplete(Request request, AsyncPCubedOperation<UserOpCompleted> op, UserServiceCallback callback)
        {
            if (request == null)
            {
                return;
            }

            bool success = false;
            string changedAlias = null;
            if (request.IsSuccessful && request.ResponseData.TryGetTypedValue("alias", out changedAlias))
            {
                success = true;
                this.CurrentUser.Alias = changedAlias;
            }

            op.Complete(new UserOpCompleted { Success = success, User = this.CurrentUser, RequestStatus = request.Status });

            if (callback != null)
            {
                callback(success, this.CurrentUser, request.Status);
            }

            if (success && this.UserModified != null)
            {
                this.UserModified(this.CurrentUser);
            }
        }
    }
}
