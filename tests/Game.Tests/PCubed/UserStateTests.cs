/*
 * Exercises the user state services against the harness server. Private state is synchronised
 * between several clients logged in as the same guid user, including conflicts and a locally
 * stored copy that survives a restart. Public state is set by one user and fetched by others. The
 * cloud save payload and its conflict handling are checked, and so are typed values in
 * KeyValueStorage across an engine reset. Client connects a new manager and logs in with the
 * shared token, so each call gives a separate PrivateUserStateService for the same user.
 */
using System.Collections.Generic;
using System.Linq;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using UnityEngine;
using Xunit;
using SyncState = MelriLor.PCubed.Services.PrivateUserStateService.SyncState;
using ResolveChoice = MelriLor.PCubed.Services.PrivateUserStateService.ResolveChoice;

namespace Game.Tests.PCubed;

public class UserStateTests
{
    /// <summary>
    /// Parses what CloudSaveService writes back into a dictionary, and exposes the protected
    /// conflict callback so the test can raise a conflict under any key.
    /// </summary>
    sealed class RecordingCloudSave : CloudSaveService
    {
        public Dictionary<string, object> Written;
        protected override void WriteToCloud(string jsonData) { Written = (Dictionary<string, object>)JSON.Deserialise(jsonData); }
        public void Conflict(string key, string data) { OnCloudDataConflicted(key, data); }
    }

    // Another client, or after Restart the next start, logged in as the same user.
    static PrivateUserStateService Client(PCubedHarness h, string token)
    {
        // Connect replaces the harness manager, so the returned service belongs to the new client
        // while earlier clients keep their own.
        h.Connect();
        Assert.True(h.Wait(h.Service<UserService>().Login(null, "guid", token)).Success);
        return h.Service<PrivateUserStateService>();
    }

    [Fact]
    public void PrivateStateSynchronisesResolvesConflictsAndKeepsItsLocalCopy()
    {
        using var h = new PCubedHarness();
        string token = h.LoginAnonymous().PrimaryAuthService.Token;
        var a = h.Service<PrivateUserStateService>();
        Assert.Equal(SyncState.UpToDate, h.Wait(a.Synchronise()).SyncState);
        a.SetUserStateData("coins", 5L);
        Assert.True(h.Wait(a.Synchronise()).Success);
        var b = Client(h, token);   // starts from the saved copy
        b.SetUserStateData("coins", 7L);
        Assert.True(h.Wait(b.Synchronise()).Success);

        a.SetUserStateData("coins", 9L);
        var r = h.Wait(a.Synchronise());
        // a last synchronised before b sent 7, so a's 9 conflicts: the result fails with
        // ConflictedServer and carries the server's 7.
        Assert.Equal((false, SyncState.ConflictedServer, 7L), (r.Success, r.SyncState, r.ServerData["coins"]));
        // Resolving for the client sends a's 9, which leaves b behind in turn. b then resolves for
        // the server and takes 9 along with a's LocalDataKey.
        Assert.Equal(SyncState.UpToDate, h.Wait(a.Resolve(ResolveChoice.Client)).SyncState);
        b.SetUserStateData("coins", 11L);
        Assert.Equal(SyncState.ConflictedServer, h.Wait(b.Synchronise()).SyncState);
        Assert.True(h.Wait(b.Resolve(ResolveChoice.Server)).Success);
        Assert.Equal((9L, a.LocalDataKey), (b.GetUserStateData("coins"), b.LocalDataKey));

        // In step, b loads the newer copy; an edit saved but not sent outlives a restart and goes up.
        a.SetUserStateData("coins", 13L);
        Assert.True(h.Wait(a.Synchronise()).Success);
        Assert.True(h.Wait(b.Synchronise()).Success);
        Assert.Equal((13L, a.LocalDataKey), (b.GetUserStateData("coins"), b.LocalDataKey));
        b.SetUserStateData("coins", 15L);
        // StoreLocalDataLocally saves b's 15 without sending it. The restart keeps the saved
        // prefs, so c starts with 15 under the key it was saved with.
        b.StoreLocalDataLocally();
        h.Restart();
        var c = Client(h, token);
        Assert.Equal((15L, a.LocalDataKey), (c.GetUserStateData("coins"), c.LocalDataKey));
        Assert.True(h.Wait(c.Synchronise()).Success);
        Assert.Equal(15L, c.GetUserStateData("coins"));
        // Sending the edit gives c a LocalDataKey different from the one a and b shared.
        Assert.NotEqual(a.LocalDataKey, c.LocalDataKey);

        // An edit saved while an update is on its way goes up at the next Synchronise.
        c.SetUserStateData("coins", 17L);
        // The first Synchronise is still pending when 19 is set and stored.
        var sending = c.Synchronise();
        c.SetUserStateData("coins", 19L);
        c.StoreLocalDataLocally();
        Assert.True(h.Wait(sending).Success);
        Assert.True(h.Wait(c.Synchronise()).Success);
        var d = Client(h, token);
        Assert.True(h.Wait(d.Synchronise(null, true)).Success);   // the server's copy
        Assert.Equal(19L, d.GetUserStateData("coins"));
    }

    [Fact]
    public void PublicStateIsSetForOneselfAndFetchedByOthers()
    {
        using var h = new PCubedHarness();
        long ann = h.LoginAnonymous().PCubedID;
        // Ann signs out while her state is on its way: it is kept as hers.
        var sent = h.Service<PublicUserStateService>().SetCurrentUserState("at the beach");
        h.Service<UserService>().Logout();
        Assert.True(h.Wait(sent));
        // GetState returns at once, without a request, and the state is held under Ann's id.
        Assert.Equal("at the beach", h.Service<PublicUserStateService>().GetState(ann).State);
        h.Connect();
        // Bob is a new anonymous user with no state, so fetching his own state gives nothing, and
        // fetching both ids gives only Ann's.
        long bob = h.LoginAnonymous().PCubedID;
        var states = h.Service<PublicUserStateService>();
        Assert.Empty(h.Wait(states.FetchCurrentUserState()));
        var fetched = Assert.Single(h.Wait(states.FetchStates(new List<long> { ann, bob })));
        Assert.Equal((ann, "at the beach"), (fetched.UserID, fetched.State));
    }

    [Fact]
    public void CloudSaveWritesTheUserStateAndResolvesWithTheConflictedProfile()
    {
        using var h = new PCubedHarness();
        var auth = h.LoginAnonymous().PrimaryAuthService;
        var state = h.Service<PrivateUserStateService>();
        state.SetUserStateData("coins", 5L);
        Assert.True(h.Wait(state.Synchronise()).Success);
        // Version 3 is read back as 3L, as the JSON reader gives back integers, the same as the 5L
        // coins.
        var cloud = new RecordingCloudSave { Version = 3 };
        cloud.Start(CoreObjectManager.ServerConnection, h.Manager);
        cloud.WriteToCloud();
        var w = cloud.Written;
        Assert.Equal(new object[] { state.LocalDataKey, 3L, 5L }, new[] { w["key"], w["version"], ((Dictionary<string, object>)w["data"])["coins"] });
        var sent = (Dictionary<string, object>)Assert.Single((List<object>)w["auth"]);
        // The single auth entry carries the guid type, id and token of the logged-in user.
        Assert.Equal(new object[] { "guid", auth.ID, auth.Token }, new[] { sent["type"], sent["id"], sent["token"] });

        // Only a whole profile under the profile key is a conflict.
        CloudSaveService.Profile raised = null;
        cloud.OnConflict = p => raised = p;
        cloud.Conflict("other", "{\"key\":\"k\",\"version\":1,\"data\":{}}");
        cloud.Conflict("__PROFILE", "{\"key\":\"k\",\"version\":1}");
        cloud.Conflict("__PROFILE", "{\"key\":\"k\"");
        // A key other than __PROFILE, a profile without data, and unparseable JSON each leave
        // OnConflict unraised.
        Assert.Null(raised);
        cloud.Conflict("__PROFILE", "{\"key\":\"k9\",\"version\":7,\"data\":{\"coins\":1}}");
        // The full profile raises the conflict with its version 7 and is kept as
        // ConflictedProfile.
        Assert.Equal((7, cloud.ConflictedProfile), (raised.Version, raised));
        // ResolveWithCloud clears the conflict and writes the cloud profile's key k9 and its data
        // back.
        cloud.ResolveWithCloud();
        Assert.False(cloud.HasConflict);
        Assert.Equal(new object[] { "k9", 1L }, new[] { cloud.Written["key"], ((Dictionary<string, object>)cloud.Written["data"])["coins"] });
    }

    [Fact]
    public void KeyValueStorageKeepsValueTypesAcrossARestart()
    {
        using var h = new PCubedHarness();
        // String, int, a long beyond the int range, bool, float and double: the type check makes
        // sure that, for example, 7 comes back as int and 0.1f as float.
        var values = new object[] { "text", 7, 1L << 40, true, 0.1f, 0.1 };
        for (int i = 0; i < values.Length; i++) KeyValueStorage.SetValue("v" + i, values[i]);
        KeyValueStorage.SetDictionary("dict", new Dictionary<string, string> { { "k", "v" } });
        KeyValueStorage.Flush();
        Player.Reset();   // what Flush did not write is lost
        // Set again after the reset, as the harness's Restart does, so storage reads from the same
        // folder.
        Application.persistentDataPath = h.DataPath;
        var back = values.Select((v, i) => KeyValueStorage.GetValue("v" + i, null)).ToArray();
        Assert.Equal(values, back);
        Assert.Equal(values.Select(v => v.GetType()), back.Select(v => v.GetType()));
        Assert.True(KeyValueStorage.TryGetKeyValue("dict", out DictionaryValue dict));
        Assert.Equal("v", Assert.Single(dict).Value);
    }
}
