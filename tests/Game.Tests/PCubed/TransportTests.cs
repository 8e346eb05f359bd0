/*
 * Checks the request transport, server time synchronisation and the JSON codec. Send builds a
 * WWWRequestManager for a URL and a hash algorithm, sends one request and pumps it until it
 * completes, then returns the status. The transport test maps each outcome to an Error value: a
 * signed success, wrong hashing, a missing session, a silent socket, a refused connection and an
 * empty reply. The time test follows TimeService reliability through a pause and a loss of
 * network. The JSON test round-trips each value kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using MelriLor.Core;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using UnityEngine;
using Xunit;
using Reliability = MelriLor.PCubed.Services.TimeService.Reliability;

namespace Game.Tests.PCubed;

public class TransportTests
{
    /// <summary>
    /// UpdateRequests must be called on each step or the request never completes. RunUntil's limit
    /// of 10 bounds the wait, separately from the manager's own RequestTimeout.
    /// </summary>
    static RequestStatus Send(string url, HashAlgorithm hasher, Request r, float timeout = 10)
    {
        var rm = new WWWRequestManager(new ConnectionConfig { ServerURL = url, AppKey = "k" }, hasher, null) { RequestTimeout = timeout };
        rm.SendRequest(r);
        Assert.True(Player.RunUntil(() => { rm.UpdateRequests(); return r.IsComplete; }, 10));
        return r.Status;
    }

    [Fact]
    public void RequestsGoOutSignedAndFailuresBecomeTheStatus()
    {
        using var h = new PCubedHarness();
        // The stand-in refuses a request without key, hash of msg, app_version, fresh nonce or session.
        var user = h.LoginAnonymous();
        var alias = new Request("/user/alias", user);
        alias.SetArgument("alias", "Pat");
        var ok = Send(h.Server.Url, SHA256.Create(), alias);
        Assert.Equal((Error.None, 200), (ok.PCubedError, ok.HttpStatusCode));
        // The server checks the hash with SHA-256, so a request hashed with MD5 is refused as
        // InvalidHash.
        Assert.Equal(Error.InvalidHash, Send(h.Server.Url, MD5.Create(), new Request("/time")).PCubedError);
        // A request made without a user carries no session, and the server's message is passed
        // through in the status.
        var noSession = Send(h.Server.Url, SHA256.Create(), new Request("/user/alias"));
        Assert.Equal((Error.InvalidSession, "a valid session_id is needed"), (noSession.PCubedError, noSession.Message));

        // Port 0 lets the system pick a free port, read back from LocalEndpoint. With a 0.3 second
        // timeout, a connection that never answers ends as PCubedTimeOut.
        var silent = new TcpListener(IPAddress.Loopback, 0);   // takes the request, never answers
        silent.Start();
        string silentUrl = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port;
        Assert.Equal(Error.PCubedTimeOut, Send(silentUrl, SHA256.Create(), new Request("/time"), 0.3f).PCubedError);
        silent.Stop();
        // Once the listener stops, the connection is refused. That maps to Unknown, with the
        // transport error kept in WWWError.
        var refused = Send(silentUrl, SHA256.Create(), new Request("/time"));
        Assert.Equal(Error.Unknown, refused.PCubedError);
        Assert.NotNull(refused.WWWError);

        // Reuses the same port. The one request it receives is closed with no body, and an empty
        // reply maps to Unknown.
        var blank = new HttpListener { Prefixes = { silentUrl + "/" } };   // answers 200 with an empty body
        blank.Start();
        blank.GetContextAsync().ContinueWith(t => t.Result.Response.Close());
        Assert.Equal(Error.Unknown, Send(silentUrl, SHA256.Create(), new Request("/time")).PCubedError);
        blank.Stop();
    }

    [Fact]
    public void ServerTimeSynchronisesAndIsLoweredOnPauseAndNetworkLoss()
    {
        using var h = new PCubedHarness();
        var time = h.Service<TimeService>();
        var results = new List<bool>();
        // Records the success flag of each completed synchronisation, so the count tells how many
        // have run.
        time.Synchronised += (ok, utc) => results.Add(ok);
        Assert.Equal(Reliability.NoTime, time.ServerTimeReliability);
        time.Synchronise();
        Assert.True(Player.RunUntil(() => results.Count == 1, 5));
        Assert.Equal(Reliability.TimeReliable, time.ServerTimeReliability);
        // The computed server time is within a couple of seconds of the local clock.
        Assert.InRange(time.ComputedCurrentServerTimeRaw - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -2, 1);

        // A pause lowers reliability at once. Resuming starts a new synchronisation, which is the
        // second entry.
        Player.SendApplicationPause(true);
        Assert.Equal(Reliability.TimeUnreliableLostFocus, time.ServerTimeReliability);
        Player.SendApplicationPause(false);
        Assert.True(Player.RunUntil(() => results.Count == 2, 5));
        Assert.Equal(Reliability.TimeReliable, time.ServerTimeReliability);

        // The loss of network is noticed on the next step. Restoring it triggers a third
        // synchronisation.
        Application.internetReachability = NetworkReachability.NotReachable;
        Player.Step();
        Assert.Equal(Reliability.TimeUnreliableDisconnected, time.ServerTimeReliability);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Assert.True(Player.RunUntil(() => results.Count == 3, 5));
        Assert.Equal(Reliability.TimeReliable, time.ServerTimeReliability);
        Assert.Equal(new[] { true, true, true }, results);
    }

    [Fact]
    public void JsonRoundTripsEveryValueKindAndReadsBadTextAsNull()
    {
        var tree = new Dictionary<string, object>
        {
            { "dict", new Dictionary<string, object> { { "x", 1L } } }, { "list", new List<object> { 1L, "two", null } },
            { "long", long.MinValue }, { "double", 1.5e-300 }, { "string", "é \"q\"\n\\ </" }, { "bool", true }, { "null", null }
        };
        var back = (Dictionary<string, object>)JSON.Deserialise(JSON.Serialise(tree, true));
        // Compares the compact serialisations of the original tree and the copy. Whole numbers
        // come back as long, fractions as double, and null stays null.
        Assert.Equal(JSON.Serialise(tree), JSON.Serialise(back));
        Assert.Equal(new[] { typeof(Dictionary<string, object>), typeof(List<object>), typeof(long), typeof(double), typeof(string), typeof(bool), null },
            new[] { "dict", "list", "long", "double", "string", "bool", "null" }.Select(k => back[k]?.GetType()));
        // Null, empty, truncated or trailing text, single quotes and bare words all give null
        // instead of throwing.
        foreach (string bad in new[] { null, "", "{", "[1,", "{\"a\":1} x", "{'a':1}", "nope" })
            Assert.Null(JSON.Deserialise(bad));
    }
}
