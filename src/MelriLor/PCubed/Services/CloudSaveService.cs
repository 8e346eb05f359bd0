/*
 * Packs a user state key, a version, the state data and the current user's auth entries into a
 * JSON payload and passes it to the virtual WriteToCloud(string). That method is empty here, so a
 * subclass performs the actual storage. Conflict reports come in through
 * OnCloudDataConflicted(key, data). Only the ProfileKey entry is parsed into ConflictedProfile,
 * after which the virtual hook and then the OnConflict event are raised. ResolveWithCloud writes
 * the conflicted profile back and clears it. Start must run first so the user-state and user
 * services are set.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.PCubed.Services
{
    public class CloudSaveService : OnlineService
    {
        /// <summary>
        /// Conflicts reported under any other key are ignored by OnCloudDataConflicted.
        /// </summary>
        protected const string ProfileKey = "__PROFILE";

        /// <summary>
        /// These field names are used both when building the write payload and when reading the
        /// key, version and data back from a conflict payload.
        /// </summary>
        const string UserStateKey = "key";
        const string UserData = "data";
        const string UserVersion = "version";
        const string UserAuth = "auth";
        const string UserAuthType = "type";
        const string UserAuthID = "id";
        const string UserAuthToken = "token";

        public enum ResolveChoice
        {
            Client, Server, Cloud
        } 

        public class Profile
        {
            public string Key { get; set; }
            public int Version { get; set; }
            public Dictionary<string, object> Data { get; set; }
        }

        private PrivateUserStateService m_privateUserStateService;
        private UserService m_userService;

        /// <summary>
        /// Raised after the virtual OnCloudDataConflicted(Profile) hook, and only for a conflict
        /// that parsed successfully.
        /// </summary>
        public System.Action<Profile> OnConflict;

        /// <summary>
        /// Sent with every write. This class never changes it, so the caller keeps it current.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// True from a successfully parsed conflict until ResolveWithCloud clears it.
        /// </summary>
        public bool HasConflict { get { return ConflictedProfile != null; } }

        public Profile ConflictedProfile { get; private set; }

        public CloudSaveService()
        {
            
        }

        public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            base.Start(requestManager, serviceManager);

            m_privateUserStateService = serviceManager.GetService<PrivateUserStateService>();
            m_userService = serviceManager.GetService<UserService>();
        }

        public void WriteToCloud()
        {
            // Saves the private user-state service's local key and data; this throws if Start has
            // not run, since that service field is still null.
            WriteToCloud(m_privateUserStateService.LocalDataKey, m_privateUserStateService.LocalData);
        }

        public void WriteToCloud( string userStateKey, Dictionary<string,object> data )
        {
            var requestData = new Dictionary<string,object>(); 
            requestData.Add(UserStateKey, userStateKey);
            requestData.Add(UserVersion, Version);
            requestData.Add(UserData, data);

            List<Dictionary<string,object>> authListData = new List<Dictionary<string,object>>();
            // With no current user, "auth" is still sent, but as an empty list.
            if (m_userService.CurrentUser != null)
            {
                var authList = m_userService.CurrentUser.AllAuthServices;
                foreach (var auth in authList)
                {
                    var authData = new Dictionary<string, object>();
                    authData.Add(UserAuthType, auth.Type);
                    authData.Add(UserAuthID, auth.ID);
                    authData.Add(UserAuthToken, auth.Token);

                    authListData.Add(authData);
                }
            }
            // Each auth entry becomes an object with "type", "id" and "token" fields, in the order
            // AllAuthServices returns them.
            requestData.Add(UserAuth, authListData);

            var payload = Json.Serialize(requestData, false, false);
            WriteToCloud(payload);
        }

        virtual protected void WriteToCloud( string jsonData )
        {
        }

        protected void OnCloudDataConflicted(string key, string data)
        {
            if (key == ProfileKey)
            {
                var dict = Json.Deserialize(data) as Dictionary<string,object>;
                if (dict != null)
                {
                    string userStateKey = null;
                    // The version is read as a long and cast to int when stored in the profile.
                    long version = 0;
                    Dictionary<string, object> dataDict = null;

                    // All three fields must be present, typed correctly and non-null. Otherwise
                    // the report is dropped silently, and any earlier ConflictedProfile stays as
                    // it was.
                    if (
                        Helpers.TryGetTypedValue<string>(
                            dict, UserStateKey, out userStateKey)
                        && Helpers.TryGetTypedValue<long>(
                            dict, UserVersion, out version)
                        && Helpers.TryGetTypedValue<Dictionary<string,object>>(
                            dict, UserData, out dataDict)
                        && userStateKey != null
                        && dataDict != null)
                    {
                        ConflictedProfile = new Profile();
                        ConflictedProfile.Key = userStateKey;
                        ConflictedProfile.Version = (int)version;
                        ConflictedProfile.Data = dataDict;

                        // The subclass hook runs before the public OnConflict event.
                        OnCloudDataConflicted(ConflictedProfile);

                        if ( OnConflict != null )
                        {
                            OnConflict( ConflictedProfile );
                        }
                    }
                }
            }          
        }

        virtual protected void OnCloudDataConflicted(Profile profile)
        {
        }

        /// <summary>
        /// Writes the cloud copy's key and data back using the service's current Version, not the
        /// profile's own version, then clears the conflict. With no conflict pending, it only logs
        /// a warning.
        /// </summary>
        public void ResolveWithCloud()
        {
            if (ConflictedProfile != null)
            {
                WriteToCloud( ConflictedProfile.Key, ConflictedProfile.Data );
                ConflictedProfile = null;
            }
            else
            {
                UnityEngine.Debug.LogWarning("No conflicted profile");
            }
        }

        /// <summary>
        /// The returned base service builds payloads but stores nothing, because its
        /// WriteToCloud(string) is empty.
        /// </summary>
        public static CloudSaveService CreateService()
        {
            return new CloudSaveService();
        }

    }
}
