/*
 * Checks RemoteConfigService and its parts. The service fetches the latest config, caches it for
 * the next start and downloads resource payloads. PayloadDescription and RemoteConfigResource are
 * parsed from data trees. Seed serves one GameData resource with a version, a greeting value, and
 * a payload whose asset bundle holds game_data text. Payload gives a complete description, which
 * the second test varies one field at a time.
 */
using System.Collections.Generic;
using MelriLor.PCubed.Services;
using UnityEngine;
using Xunit;

namespace Game.Tests.PCubed;

public class RemoteConfigTests
{
    /// <summary>
    /// Changing the version string makes the server send fresh values. With the same version it
    /// leaves them out.
    /// </summary>
    static string Seed(string version, string greeting) => "{\"resources\":[{\"name\":\"GameData\",\"version\":\"" + version +
        "\",\"values\":{\"greeting\":\"" + greeting + "\"},\"payload\":{\"assets\":{\"game_data\":\"{}\"}}}]}";

    static Dictionary<string, object> Payload() => new Dictionary<string, object> { { "guid", "g" }, { "id", 2L },
        { "url", "http://x/a.unity3d" }, { "hash", "h" }, { "alias", "a" }, { "crc", 4000000000L }, { "version", 1L } };

    /// <summary>
    /// Reads the greeting of GameData, or null when it is absent.
    /// </summary>
    static string Greeting(RemoteConfigService rc) => rc.GetResource("GameData").GetResourceValue("greeting", null);

    [Fact]
    public void LatestConfigIsCachedForTheNextStartAndItsPayloadDownloaded()
    {
        using var h = new PCubedHarness(Seed("3", "hi"));
        var rc = h.Service<RemoteConfigService>();
        Assert.True(h.Wait(rc.RequestLatestConfig(false)));
        var res = rc.GetResource("GameData");
        Assert.Equal((true, "3", "hi"), (rc.ConfigLoadedFromServer, res.Version, Greeting(rc)));
        // The payload's asset bundle can be used right after this request, without a separate call
        // to DownloadConfigPayloads.
        Assert.Equal("{}", res.Payload.assetBundle.LoadAsset<TextAsset>("game_data").text);

        h.Restart();
        rc = h.Service<RemoteConfigService>();
        // After a restart the resource comes from the cache as LoadedOffline, with its values
        // intact before any request.
        Assert.Equal((RemoteConfigResource.ResourceState.LoadedOffline, "hi"), (rc.GetResource("GameData").State, Greeting(rc)));
        Assert.True(h.Wait(rc.DownloadConfigPayloads()));
        // A second download with the payload already loaded still reports success.
        Assert.True(h.Wait(rc.DownloadConfigPayloads()));   // again, once loaded
        Assert.Equal(RemoteConfigResource.PayloadState.Downloaded, rc.GetResource("GameData").PayloadLoadedState);
        // No request has reached the server since the restart, so the flag stays false.
        Assert.False(rc.ConfigLoadedFromServer);

        // For a version the client sends, the server leaves the values out: they stay.
        Assert.True(h.Wait(rc.RequestLatestConfig(false)));
        Assert.Equal("hi", Greeting(rc));
        // A new version makes the server send the values again, and they replace the cached
        // greeting.
        h.Server.AddSeed(Seed("4", "hello"));
        Assert.True(h.Wait(rc.RequestLatestConfig(false)));
        Assert.Equal("hello", Greeting(rc));
    }

    [Fact]
    public void PayloadDescriptionIsReadWholeOrNotAtAll()
    {
        var pd = PayloadDescription.CreateFromDataTree(Payload());
        // The CRC of 4000000000 is above int range but fits the uint field.
        Assert.Equal(("g", 2, "http://x/a.unity3d", "h", "a", 4000000000u, 1), (pd.GUID, pd.ID, pd.URL, pd.Hash, pd.Alias, pd.CRC, pd.Version));
        foreach (string key in Payload().Keys)
        {
            var missing = Payload();
            missing.Remove(key);
            var wrongType = Payload();
            // Strings become the number 1 and numbers become the text "1", so every field is shown
            // to be both required and typed.
            wrongType[key] = wrongType[key] is string ? (object)1L : "1";
            Assert.Null(PayloadDescription.CreateFromDataTree(missing));
            Assert.Null(PayloadDescription.CreateFromDataTree(wrongType));
        }
    }

    [Fact]
    public void RemoteConfigResourceKeepsStringValuesAndFollowsItsPayloadEntry()
    {
        var res = new RemoteConfigResource();
        // A resource needs both a name and a version to load.
        Assert.False(res.LoadFromDataTree(new Dictionary<string, object> { { "resource_version", "1" } }, true));
        Assert.False(res.LoadFromDataTree(new Dictionary<string, object> { { "resource_name", "R" } }, true));
        Assert.True(res.LoadFromDataTree(new Dictionary<string, object> { { "resource_name", "R" }, { "resource_version", "3" },
            { "key_values", new Dictionary<string, object> { { "a", "x" }, { "n", 5L } } }, { "payload", Payload() } }, true));
        // Only string values are kept, so the number under "n" is dropped.
        Assert.Equal(new Dictionary<string, string> { { "a", "x" } }, res.ResourceData);
        Assert.Equal((RemoteConfigResource.ResourceState.LoadedOnline, RemoteConfigResource.PayloadState.Pending), (res.State, res.PayloadLoadedState));

        // Without key_values the values stay; without a payload it is dropped.
        Assert.True(res.LoadFromDataTree(new Dictionary<string, object> { { "resource_name", "R" }, { "resource_version", "4" } }, true));
        Assert.Equal(("4", "x", RemoteConfigResource.PayloadState.None), (res.Version, res.GetResourceValue("a", null), res.PayloadLoadedState));
    }
}
