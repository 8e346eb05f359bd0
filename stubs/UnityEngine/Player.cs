// Stand-in for the Unity engine (UnityEngine): the frame loop (Player, stand-in only), Time, and the message machinery behind it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine;

// What the Unity player does each frame, driven by the start and the tests.
public static class Player
{
    public static int FrameSleepMilliseconds { get; set; } = 5;   // pause between frames of RunFor/RunUntil
    public static bool IsQuitting { get; private set; }

    // One frame: scene loads, posted messages, Start, FixedUpdate, Update, coroutines and Invokes, LateUpdate, end of frame, Destroys.
    public static void Step()
    {
        Time.BeginFrame();
        SceneManager.ProcessLoads();
        RunPosted();
        Engine.RunStarts();
        Engine.RunFixed();
        Engine.Each("Update");
        Scheduler.AfterUpdate();
        Engine.Each("LateUpdate");
        Scheduler.EndOfFrame();
        Engine.RunDestroys();
    }

    public static void RunFor(float seconds)
    {
        float end = Time.realtimeSinceStartup + seconds;
        do { Step(); Pause(); } while (!IsQuitting && Time.realtimeSinceStartup < end);
    }

    // Steps frames until the condition holds (true) or the time is up or the game quits (false).
    public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
    {
        float end = Time.realtimeSinceStartup + timeoutSeconds;
        for (; !condition(); Step(), Pause())
            if (IsQuitting || Time.realtimeSinceStartup >= end) return false;
        return true;
    }

    static void Pause() { if (FrameSleepMilliseconds > 0) Thread.Sleep(FrameSleepMilliseconds); }

    static readonly List<Action> s_posted = new();

    // A message from outside the engine (a native callback): it runs early in the next frame, never re-entrantly.
    internal static void Post(Action message) { lock (s_posted) s_posted.Add(message); }

    static void RunPosted()
    {
        Action[] due;
        lock (s_posted) { due = s_posted.ToArray(); s_posted.Clear(); }
        foreach (Action message in due)
        {
            try { message(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    // Back to a fresh start for the next test: every object destroyed (OnDisable, OnDestroy), scenes, coroutines,
    // registered resources, time, the in-memory PlayerPrefs, posted messages, the Android settings and the screen size.
    public static void Reset()
    {
        Engine.Reset();
        Screen.Reset();
        lock (s_posted) s_posted.Clear();
        AndroidJavaObject.ResetSettings();
        Scheduler.Clear();
        SceneManager.Reset();
        Resources.Reset();
        PlayerPrefs.Reset();
        Time.Reset();
        IsQuitting = false;
    }

    public static void SendApplicationPause(bool paused) => Engine.Broadcast("OnApplicationPause", paused);
    public static void SendApplicationFocus(bool focused) => Engine.Broadcast("OnApplicationFocus", focused);

    // Ends the loops; scripts get OnApplicationQuit and PlayerPrefs are written, as Unity does on quit.
    public static void Quit()
    {
        if (IsQuitting) return;
        IsQuitting = true;
        Engine.Broadcast("OnApplicationQuit", null);
        PlayerPrefs.SaveIfChanged();
    }

    // Runs code that builds objects, then gives them Awake/OnEnable, so fields set while building are
    // in place before Awake (as a scene's inspector values are).
    public static void Build(Action builder) => Engine.Build(builder);

    // An object outside the scene, for Instantiate and Resources.Register: its scripts never run.
    public static GameObject CreatePrefab(string name)
    {
        var go = new GameObject(name);
        Engine.MakeAsset(go);
        return go;
    }

    public static GameObject Find(string nameOrPath, bool includeInactive = true) => Engine.Find(nameOrPath, includeInactive);
    public static GameObject[] Roots => Engine.s_roots.ToArray();
}

public static class Time
{
    static readonly System.Diagnostics.Stopwatch s_clock = System.Diagnostics.Stopwatch.StartNew();
    static double s_lastFrame;
    static float s_time, s_delta;
    internal static float s_fixedTime;
    internal static bool s_inFixed;

    // Inside FixedUpdate, time and deltaTime are the fixed step's, as in Unity.
    public static float time => s_inFixed ? s_fixedTime : s_time;
    public static float deltaTime => s_inFixed ? fixedDeltaTime : s_delta;
    public static float fixedTime => s_fixedTime;
    public static float unscaledTime { get; private set; }
    public static float unscaledDeltaTime { get; private set; }
    public static float realtimeSinceStartup => (float)s_clock.Elapsed.TotalSeconds;
    public static int frameCount { get; private set; }
    public static float timeScale { get; set; } = 1f;
    public static float fixedDeltaTime { get; set; } = 0.02f;
    public static float maximumDeltaTime { get; set; } = 1f / 3f;

    internal static void BeginFrame()
    {
        double now = s_clock.Elapsed.TotalSeconds;
        unscaledDeltaTime = frameCount == 0 ? 0f : (float)(now - s_lastFrame);
        s_lastFrame = now;
        unscaledTime = (float)now;
        s_delta = Math.Min(unscaledDeltaTime, maximumDeltaTime) * timeScale;
        s_time += s_delta;
        frameCount++;
    }

    internal static void Reset()
    {
        s_clock.Restart();
        s_lastFrame = s_time = s_delta = s_fixedTime = unscaledTime = unscaledDeltaTime = frameCount = 0;
        timeScale = 1f;
        fixedDeltaTime = 0.02f;
        maximumDeltaTime = 1f / 3f;
    }
}

// Scene registry and message dispatch. Each script's state (awake, enabled-and-active, started) is brought in
// line with its object's activity by Sync/Refresh, which may be called any number of times.
static class Engine
{
    internal static readonly List<GameObject> s_roots = new();
    static readonly List<MonoBehaviour> s_live = new();
    static readonly List<KeyValuePair<Object, float>> s_destroys = new();
    static readonly Dictionary<(Type, string), MethodInfo> s_methods = new();
    static int s_hold;

    internal static void AddRoot(GameObject go) { if (!go.m_isAsset && !s_roots.Contains(go)) s_roots.Add(go); }
    internal static void RemoveRoot(GameObject go) => s_roots.Remove(go);

    internal static void MakeAsset(GameObject go)
    {
        go.transform.SetParent(null, false);
        RemoveRoot(go);
        go.m_isAsset = true;
        Sync(go);
    }

    internal static void Build(Action builder)
    {
        s_hold++;
        try { builder(); }
        finally
        {
            if (--s_hold == 0) foreach (GameObject root in s_roots.ToArray()) Sync(root);
        }
    }

    internal static void Sync(GameObject go)
    {
        if (s_hold > 0 || go is null || go.m_destroyed) return;
        foreach (Component c in go.m_components.ToArray())
        {
            if (!(c is MonoBehaviour mb) || mb.m_destroyed || mb.m_dying) continue;
            if (!mb.m_awoken && go.activeInHierarchy)
            {
                mb.m_awoken = true;
                Call(mb, "Awake");
            }
            if (!go.activeInHierarchy) Scheduler.Stop(mb, co => true);   // deactivation ends its coroutines
            Refresh(mb);
        }
        foreach (Transform child in go.transform.m_children.ToArray()) Sync(child.gameObject);
    }

    internal static void Refresh(MonoBehaviour mb)
    {
        if (s_hold > 0) return;
        bool live = mb.m_awoken && mb.m_enabled && !mb.m_destroyed && !mb.m_dying && mb.gameObject != null && mb.gameObject.activeInHierarchy;
        if (live == mb.m_live) return;
        mb.m_live = live;
        if (live) s_live.Add(mb); else s_live.Remove(mb);
        Call(mb, live ? "OnEnable" : "OnDisable");
    }

    internal static void ScriptableCreated(ScriptableObject so) { Call(so, "Awake"); Call(so, "OnEnable"); }

    internal static void RunStarts()
    {
        foreach (MonoBehaviour mb in s_live.ToArray())
        {
            if (!mb.m_live || mb.m_started) continue;
            mb.m_started = true;
            if (Call(mb, "Start", null, out object result) && result is System.Collections.IEnumerator routine)
                Scheduler.Start(mb, routine, "Start");
        }
    }

    internal static void Each(string message)
    {
        foreach (MonoBehaviour mb in s_live.ToArray())
            if (mb.m_live && mb.m_started) Call(mb, message);
    }

    internal static void Broadcast(string message, object arg)
    {
        foreach (MonoBehaviour mb in s_live.ToArray())
            if (mb.m_live) Call(mb, message, arg, out _);
    }

    internal static void RunFixed()
    {
        if (Time.fixedDeltaTime <= 0f) return;
        for (int n = 0; Time.s_fixedTime + Time.fixedDeltaTime <= Time.time; n++)
        {
            if (n == 50) { Time.s_fixedTime = Time.time; break; }   // too far behind: skip ahead
            Time.s_fixedTime += Time.fixedDeltaTime;
            Time.s_inFixed = true;
            try { Each("FixedUpdate"); Scheduler.AfterFixed(); }
            finally { Time.s_inFixed = false; }
        }
    }

    // Finds a method by name on the type or its bases, public or not, taking at most one argument.
    internal static MethodInfo FindMethod(Type type, string name)
    {
        lock (s_methods)
        {
            if (s_methods.TryGetValue((type, name), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(all).FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1);
            return s_methods[(type, name)] = found;
        }
    }

    internal static void Call(Object target, string name) => Call(target, name, null, out _);

    // Calls a message; false when the object has no such method. Exceptions are logged, as Unity does.
    internal static bool Call(Object target, string name, object arg, out object result)
    {
        result = null;
        MethodInfo m = FindMethod(target.GetType(), name);
        if (m == null) return false;
        ParameterInfo[] ps = m.GetParameters();
        object[] args = ps.Length == 0 ? null
            : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
        try { result = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
        catch (Exception e) { Debug.LogException(e); }
        return true;
    }

    internal static void QueueDestroy(Object obj, float delay) => s_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));

    internal static void RunDestroys()
    {
        foreach (var d in s_destroys.ToArray())
        {
            if (d.Value > Time.time) continue;
            s_destroys.Remove(d);
            DestroyNow(d.Key);
        }
    }

    internal static void DestroyNow(Object obj)
    {
        if (Object.IsNull(obj)) return;
        switch (obj)
        {
            case GameObject go:
                List<GameObject> all = Subtree(go).ToList();
                var scripts = all.SelectMany(g => g.m_components.OfType<MonoBehaviour>()).ToList();
                foreach (MonoBehaviour mb in scripts) mb.m_dying = true;
                foreach (MonoBehaviour mb in scripts) Disable(mb);
                foreach (MonoBehaviour mb in scripts) if (mb.m_awoken) Call(mb, "OnDestroy");
                if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
                else RemoveRoot(go);
                MarkDestroyed(all);
                break;
            case Transform _:
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                break;
            case Component c:
                if (c is MonoBehaviour script)
                {
                    script.m_dying = true;
                    Disable(script);
                    if (script.m_awoken) Call(script, "OnDestroy");
                }
                c.gameObject?.m_components.Remove(c);
                c.m_destroyed = true;
                break;
            default:
                if (obj is ScriptableObject) { Call(obj, "OnDisable"); Call(obj, "OnDestroy"); }
                obj.m_destroyed = true;
                break;
        }
    }

    static void Disable(MonoBehaviour mb)
    {
        Scheduler.Stop(mb, c => true);
        Scheduler.CancelInvoke(mb, null);
        if (!mb.m_live) return;
        mb.m_live = false;
        s_live.Remove(mb);
        Call(mb, "OnDisable");
    }

    internal static IEnumerable<GameObject> Subtree(GameObject go)
    {
        yield return go;
        foreach (Transform child in go.transform.m_children.ToArray())
            foreach (GameObject g in Subtree(child.gameObject)) yield return g;
    }

    // Components (or objects) of a type on active objects of the scene.
    internal static IEnumerable<Object> FindObjects(Type type)
    {
        foreach (GameObject go in s_roots.ToArray().SelectMany(Subtree).Where(g => g.activeInHierarchy).ToList())
        {
            if (type.IsInstanceOfType(go)) yield return go;
            foreach (Component c in go.m_components.ToArray())
                if (type.IsInstanceOfType(c)) yield return c;
        }
    }

    // A name anywhere, or a path of names ("Canvas/Popup/OK"; a leading '/' means from a root).
    internal static GameObject Find(string path, bool includeInactive)
    {
        if (string.IsNullOrEmpty(path)) return null;
        bool fromRoot = path.StartsWith("/");
        string[] parts = path.TrimStart('/').Split(new[] { '/' }, 2);
        IEnumerable<GameObject> candidates = fromRoot ? s_roots.ToArray() : s_roots.ToArray().SelectMany(Subtree);
        foreach (GameObject go in candidates)
        {
            if (go.name != parts[0] || !(includeInactive || go.activeInHierarchy)) continue;
            Transform t = parts.Length == 1 ? go.transform : go.transform.Find(parts[1]);
            if (t != null && (includeInactive || t.gameObject.activeInHierarchy)) return t.gameObject;
        }
        return null;
    }

    static void MarkDestroyed(IEnumerable<GameObject> objects)
    {
        foreach (GameObject go in objects.ToList())
        {
            go.m_destroyed = true;
            foreach (Component c in go.m_components) c.m_destroyed = true;
        }
    }

    // Every object is destroyed as on quitting, so scripts get OnDisable and OnDestroy.
    internal static void Reset()
    {
        foreach (GameObject root in s_roots.ToArray()) DestroyNow(root);
        s_roots.Clear();
        s_live.Clear();
        s_destroys.Clear();
        s_hold = 0;
    }
}
