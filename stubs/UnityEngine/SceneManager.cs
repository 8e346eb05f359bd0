// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are builders the start registers by name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode { Single, Additive }

public struct Scene
{
    public string name { get; internal set; }
    public bool IsValid() => !string.IsNullOrEmpty(name);
}

public static class SceneManager
{
    sealed class Load { public string name; public LoadSceneMode mode; public AsyncOperation op; }

    static readonly Dictionary<string, Action> s_builders = new();
    static readonly List<Load> s_pending = new();
    static string s_active = "";

    // Stand-in only: the code that builds the named scene's objects (what a Unity scene file holds).
    public static void RegisterSceneBuilder(string name, Action builder) => s_builders[name] = builder;

    public static Scene GetActiveScene() => new Scene { name = s_active };

    // As in Unity, even LoadScene completes at the start of the next frame.
    public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
    public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
    public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
    {
        if (sceneName == null || !s_builders.ContainsKey(sceneName))
        {
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            return null;
        }
        var load = new Load { name = sceneName, mode = mode, op = new AsyncOperation() };
        s_pending.Add(load);
        return load.op;
    }

    // Called by the frame loop. A single-mode load first destroys every root object not kept by
    // DontDestroyOnLoad; the new objects get Awake/OnEnable once the builder is done.
    internal static void ProcessLoads()
    {
        foreach (Load load in s_pending.ToArray())
        {
            if (!load.op.allowSceneActivation) { load.op.progress = 0.9f; continue; }
            s_pending.Remove(load);
            if (load.mode == LoadSceneMode.Single)
            {
                foreach (GameObject root in Engine.s_roots.ToArray())
                    if (!root.m_keepOnLoad) Engine.DestroyNow(root);
                s_active = load.name;
            }
            try { Engine.Build(s_builders[load.name]); }
            catch (Exception e) { Debug.LogException(e); }
            load.op.progress = 1f;
            load.op.isDone = true;
        }
    }

    internal static void Reset()
    {
        s_builders.Clear();
        s_pending.Clear();
        s_active = "";
    }
}
