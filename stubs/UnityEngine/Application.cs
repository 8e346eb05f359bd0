// Stand-in for the Unity engine (UnityEngine): Application, Debug (standard output), PlayerPrefs (a file) and Resources (a folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine;

public enum RuntimePlatform
{
    OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
    LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
}

public enum SystemLanguage
{
    Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
    Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
    Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
    Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
}

public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

public static class Application
{
    // Set by the start (and by tests, to a temp folder); PlayerPrefs lives here.
    public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "UnityEngineStandIn");
    /// <summary>
    /// Always Android here, unlike Unity, which reports the platform the player actually runs on.
    /// </summary>
    public static RuntimePlatform platform => RuntimePlatform.Android;
    /// <summary>
    /// Always English here; Unity reports the device's language.
    /// </summary>
    public static SystemLanguage systemLanguage => SystemLanguage.English;
    /// <summary>
    /// Unity's is read-only and follows the device's connection; here it stays at whatever value
    /// was set.
    /// </summary>
    public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;   // settable: tests can go offline
    /// <summary>
    /// Fixed here, unlike Unity, which reports whether it runs inside the editor and whether play
    /// mode is on.
    /// </summary>
    public static bool isEditor => false;
    public static bool isPlaying => true;
    /// <summary>
    /// Unity's version is read-only and comes from the build settings; here any code can set it.
    /// </summary>
    public static string version { get; set; } = "1.0";
    /// <summary>
    /// Only logged; Unity hands the URL to the system's browser or handler.
    /// </summary>
    public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
    public static void Quit() => Player.Quit();
}

// One line on standard output per call; warnings and errors are prefixed.
public static class Debug
{
    /// <summary>
    /// Always true here; Unity gives true only in development builds and the editor.
    /// </summary>
    public static bool isDebugBuild => true;

    public static void Log(object message) => Write("", message);
    public static void LogWarning(object message) => Write("Warning: ", message);
    public static void LogError(object message) => Write("Error: ", message);
    public static void LogException(Exception exception) => Write("Exception: ", exception);
    public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
    public static void LogWarningFormat(string format, params object[] args) => Write("Warning: ", string.Format(format, args));
    public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));
    /// <summary>
    /// Only logged; Unity pauses the editor.
    /// </summary>
    public static void Break() => Write("", "Debug.Break");

    static void Write(string prefix, object message)
    {
        // An exception's trace is cut where the engine's reflective call into the script begins.
        string text = message is Exception e ? string.Join("\n", e.ToString().Split('\n').TakeWhile(l => !l.Contains(" System.Reflection.") && !l.Contains(" InvokeStub_")))
            : message == null ? "Null" : message.ToString();
        Console.Out.WriteLine(prefix + text.Replace("\r", "").Replace("\n", " | "));
    }
}

// Kept in memory; read from persistentDataPath/PlayerPrefs.json on first use (again if the path changes),
// written there by Save (and on Player.Quit).
public static class PlayerPrefs
{
    sealed class Data
    {
        public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
    }

    static readonly JsonSerializerOptions s_json = new JsonSerializerOptions
    {
        NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals
    };
    static Data s_data;
    static string s_file;
    static bool s_changed;

    static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

    static Data Prefs
    {
        get
        {
            if (s_data != null && s_file == FilePath) return s_data;
            s_file = FilePath;
            s_changed = false;
            try { s_data = File.Exists(s_file) ? JsonSerializer.Deserialize<Data>(File.ReadAllText(s_file), s_json) : null; }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + s_file + ": " + e.Message); s_data = null; }
            return s_data = s_data ?? new Data();
        }
    }

    public static string GetString(string key) => GetString(key, "");
    public static string GetString(string key, string defaultValue) => Prefs.Strings.TryGetValue(key, out string v) ? v : defaultValue;
    public static int GetInt(string key) => GetInt(key, 0);
    public static int GetInt(string key, int defaultValue) => Prefs.Ints.TryGetValue(key, out int v) ? v : defaultValue;
    public static float GetFloat(string key) => GetFloat(key, 0f);
    public static float GetFloat(string key, float defaultValue) => Prefs.Floats.TryGetValue(key, out float v) ? v : defaultValue;

    public static void SetString(string key, string value) { DeleteKey(key); Prefs.Strings[key] = value ?? ""; }
    public static void SetInt(string key, int value) { DeleteKey(key); Prefs.Ints[key] = value; }
    public static void SetFloat(string key, float value) { DeleteKey(key); Prefs.Floats[key] = value; }

    public static bool HasKey(string key) => Prefs.Strings.ContainsKey(key) || Prefs.Ints.ContainsKey(key) || Prefs.Floats.ContainsKey(key);
    public static void DeleteKey(string key)
    {
        Data d = Prefs;
        d.Strings.Remove(key);
        d.Ints.Remove(key);
        d.Floats.Remove(key);
        s_changed = true;
    }
    public static void DeleteAll()
    {
        s_data = new Data();
        s_file = FilePath;
        s_changed = true;
    }

    public static void Save()
    {
        Data d = Prefs;
        Directory.CreateDirectory(Path.GetDirectoryName(s_file));
        File.WriteAllText(s_file, JsonSerializer.Serialize(d, s_json));
        s_changed = false;
    }

    internal static void SaveIfChanged() { if (s_data != null && s_changed) Save(); }

    internal static void Reset()
    {
        s_data = null;
        s_file = null;
        s_changed = false;
    }
}

// Text assets come from files under Root ("game_data" finds game_data.json); other assets are those the start
// registered. Art that is missing (a Sprite or a texture) comes back as a blank placeholder with that name.
public static class Resources
{
    static readonly Dictionary<string, Object> s_registered = new(StringComparer.OrdinalIgnoreCase);

    public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

    // A GameObject registered here becomes a prefab: taken out of the scene, its scripts no longer run.
    public static void Register(string path, Object asset)
    {
        if (asset is GameObject go && !go.m_isAsset) Engine.MakeAsset(go);
        s_registered[path] = asset;
    }

    public static Object Load(string path) => Load(path, typeof(Object));
    public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
    public static Object Load(string path, Type type)
    {
        if (s_registered.TryGetValue(path, out Object found) && type.IsInstanceOfType(found) && !Object.IsNull(found)) return found;
        string name = Path.GetFileName(path);
        if (type.IsAssignableFrom(typeof(TextAsset)))
        {
            string file = FindFile(path);
            if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = name };
        }
        // Unity's Resources.Load gives null when no asset is found at the path; here a missing
        // sprite or texture comes back as a 1x1 texture.
        if (type == typeof(Sprite)) return new Sprite { name = name, texture = new Texture2D(1, 1) { name = name } };
        if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(1, 1) { name = name };
        return null;
    }

    static string FindFile(string path)
    {
        string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
        string name = Path.GetFileName(path);
        if (!Directory.Exists(dir)) return null;
        return Directory.EnumerateFiles(dir, name + ".*").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
    }

    // Each Load reads the file afresh, so there is nothing to free.
    public static void UnloadAsset(Object assetToUnload) { }

    internal static void Reset() => s_registered.Clear();
}
