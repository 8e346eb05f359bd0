// Stand-in for the Unity engine (UnityEngine): WWW doing real HTTP with HttpClient, and AssetBundle as a zip of text assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine;

// The request runs on a background task; isDone turns true once the whole answer (or the failure) is in.
// Until then error is null and text/bytes/headers are empty, as in Unity.
public class WWW : CustomYieldInstruction, IDisposable
{
    static readonly HttpClient s_client = new HttpClient();

    readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
    volatile bool m_done;
    string m_error;
    byte[] m_bytes = Array.Empty<byte>();
    Dictionary<string, string> m_headers = new();
    AssetBundle m_bundle;

    public WWW(string url) : this(url, null, null) { }

    // A POST when postData is given; a "content-type" header sets the body's type.
    public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, null) { }

    WWW(string url, byte[] postData, Dictionary<string, string> headers, string cacheFile)
    {
        this.url = url;
        var sent = headers == null ? null : new Dictionary<string, string>(headers);
        Task.Run(() => Fetch(postData, sent, cacheFile));
    }

    // Unity's bundle cache: a download is kept by URL and version under the app's data folder, and a later call
    // for the same URL and version (in this run or the next) takes it from there without the network.
    // The CRC is not checked.
    public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) => new WWW(url, null, null,
        Path.Combine(Application.persistentDataPath, "BundleCache", Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))) + "." + version));

    async Task Fetch(byte[] postData, Dictionary<string, string> headers, string cacheFile)
    {
        try
        {
            if (cacheFile != null && File.Exists(cacheFile))
            {
                m_bytes = File.ReadAllBytes(cacheFile);
                m_done = true;
                return;
            }
            using var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            foreach (var h in headers ?? new Dictionary<string, string>())
            {
                if (request.Content != null && h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    request.Content.Headers.Remove("Content-Type");
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", h.Value);
                }
                else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            using HttpResponseMessage response = await s_client.SendAsync(request, m_cancel.Token);
            m_bytes = await response.Content.ReadAsByteArrayAsync(m_cancel.Token);
            var received = new Dictionary<string, string>();
            foreach (var h in response.Headers.Concat(response.Content.Headers)) received[h.Key] = string.Join(", ", h.Value);
            string status = (int)response.StatusCode + " " + response.ReasonPhrase;
            received["STATUS"] = "HTTP/" + response.Version + " " + status;
            m_headers = received;
            if (!response.IsSuccessStatusCode) m_error = status;
            else if (cacheFile != null)
            {
                try { Directory.CreateDirectory(Path.GetDirectoryName(cacheFile)); File.WriteAllBytes(cacheFile, m_bytes); }
                catch (IOException) { }   // not kept this time: the download itself stands
            }
        }
        catch (OperationCanceledException) when (m_cancel.IsCancellationRequested) { m_error = "Request aborted"; }
        catch (Exception e) { m_error = e.Message; }
        m_done = true;
    }

    public string url { get; }
    public bool isDone => m_done;
    public float progress => m_done ? 1f : 0f;
    public string error => m_done ? m_error : null;
    public byte[] bytes => m_done ? m_bytes : Array.Empty<byte>();
    public string text => m_done ? TextAsset.Decode(m_bytes) : "";
    public Dictionary<string, string> responseHeaders => m_done ? m_headers : new Dictionary<string, string>();
    public override bool keepWaiting => !m_done;

    // Built once from the bytes; made again if an earlier one was unloaded.
    public AssetBundle assetBundle
    {
        get
        {
            if (!m_done || m_error != null) return null;
            if (Object.IsNull(m_bundle)) m_bundle = AssetBundle.LoadFromMemory(m_bytes);
            return m_bundle;
        }
    }

    public void Dispose() { if (!m_done) m_cancel.Cancel(); }
}

public sealed class AssetBundle : Object
{
    readonly Dictionary<string, byte[]> m_entries;
    readonly List<Object> m_loaded = new();

    AssetBundle(Dictionary<string, byte[]> entries) { m_entries = entries; }

    public static AssetBundle LoadFromMemory(byte[] binary)
    {
        try
        {
            var entries = new Dictionary<string, byte[]>();
            using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                foreach (ZipArchiveEntry e in zip.Entries.Where(e => e.Name != ""))
                {
                    using Stream s = e.Open();
                    var data = new MemoryStream();
                    s.CopyTo(data);
                    entries[e.FullName] = data.ToArray();
                }
            return new AssetBundle(entries);
        }
        catch (InvalidDataException)
        {
            Debug.LogError("The AssetBundle can't be loaded: the data is not a zip of assets.");
            return null;
        }
    }

    // An entry matches by its path or file name, with or without extension, in any case.
    public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
    public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
    public Object LoadAsset(string name, Type type)
    {
        if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
        foreach (var entry in m_entries)
        {
            string file = Path.GetFileName(entry.Key);
            string[] names = { entry.Key, Path.ChangeExtension(entry.Key, null), file, Path.GetFileNameWithoutExtension(file) };
            if (!names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase))) continue;
            var asset = new TextAsset(entry.Value) { name = Path.GetFileNameWithoutExtension(file) };
            m_loaded.Add(asset);
            return asset;
        }
        return null;
    }

    public Object[] LoadAllAssets() => m_entries.Keys.Select(LoadAsset).ToArray();

    public void Unload(bool unloadAllLoadedObjects)
    {
        if (unloadAllLoadedObjects) foreach (Object o in m_loaded) o.m_destroyed = true;
        m_destroyed = true;
    }
}
