// Stand-in for the Unity engine (UnityEngine): coroutines, yield instructions, Invoke and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float m_seconds;
    public WaitForSeconds(float seconds) { m_seconds = seconds; }
}

public sealed class WaitForEndOfFrame : YieldInstruction { }
public sealed class WaitForFixedUpdate : YieldInstruction { }

// Waits while keepWaiting is true, checked once a frame after Update.
public abstract class CustomYieldInstruction : IEnumerator
{
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public virtual void Reset() { }
}

public sealed class WaitUntil : CustomYieldInstruction
{
    readonly Func<bool> m_predicate;
    public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
    public override bool keepWaiting => !m_predicate();
}

public sealed class WaitWhile : CustomYieldInstruction
{
    readonly Func<bool> m_predicate;
    public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
    public override bool keepWaiting => m_predicate();
}

public class WaitForSecondsRealtime : CustomYieldInstruction
{
    readonly float m_until;
    public WaitForSecondsRealtime(float time) { m_until = Time.realtimeSinceStartup + time; }
    public override bool keepWaiting => Time.realtimeSinceStartup < m_until;
}

/// <summary>
/// Unlike Unity's AsyncOperation, this one has no completed event and no priority, so a script can
/// only poll isDone and progress.
/// </summary>
public class AsyncOperation : YieldInstruction
{
    public bool isDone { get; internal set; }
    public float progress { get; internal set; }
    public bool allowSceneActivation { get; set; } = true;
}

public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour m_owner;
    internal IEnumerator m_routine;
    internal string m_method;
    internal bool m_done;
    internal Wait m_wait;
    internal int m_frame;            // earliest frame to resume (for Fixed: the fixed-step count)
    internal float m_until;          // WaitForSeconds
    internal Func<bool> m_ready;     // WaitUntil and the like
    internal Coroutine m_child;      // nested coroutine waited for
    internal bool m_ownsChild;       // the child came from `yield return IEnumerator`, so it stops with us
    internal readonly List<Coroutine> m_waiters = new();
    internal Coroutine() { }
}

internal enum Wait { Frame, Seconds, EndOfFrame, Fixed, Until, Child }

static class Scheduler
{
    sealed class Invocation { public MonoBehaviour mb; public string method; public float due; public int frame; }

    static readonly List<Coroutine> s_running = new();
    static readonly List<Invocation> s_invokes = new();
    static int s_fixedSteps;
    static bool s_inEndOfFrame;

    internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine, string method)
    {
        if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
        if (mb.gameObject == null || !mb.gameObject.activeInHierarchy)
        { Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!"); return null; }
        var c = new Coroutine { m_owner = mb, m_routine = routine, m_method = method };
        s_running.Add(c);
        Resume(c);   // runs at once up to its first yield
        return c;
    }

    static void Resume(Coroutine c)
    {
        while (!c.m_done)
        {
            bool more;
            try { more = c.m_routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (c.m_done) return;
            if (!more) { Finish(c); return; }
            if (MustWait(c, c.m_routine.Current)) return;
        }
    }

    // Sets what the coroutine waits for; false when that is already there and it goes on at once.
    static bool MustWait(Coroutine c, object y)
    {
        (c.m_frame, c.m_ready, c.m_child) = (Time.frameCount + 1, null, null);
        switch (y)
        {
            case WaitForSeconds w: c.m_wait = Wait.Seconds; c.m_until = Time.time + w.m_seconds; return true;
            case WaitForEndOfFrame _: c.m_wait = Wait.EndOfFrame; c.m_frame = Time.frameCount + (s_inEndOfFrame ? 1 : 0); return true;
            case WaitForFixedUpdate _: c.m_wait = Wait.Fixed; c.m_frame = s_fixedSteps + 1; return true;
            case Coroutine child:
                return WaitFor(c, child, false);
            case CustomYieldInstruction custom:
                return Until(c, () => !custom.keepWaiting);
            case IEnumerator nested:
                Coroutine started = Start(c.m_owner, nested, null);
                if (started == null) { c.m_wait = Wait.Frame; return true; }
                return WaitFor(c, started, true);
            case AsyncOperation op:
                return Until(c, () => op.isDone);
            default: c.m_wait = Wait.Frame; return true;   // null and anything else: the next frame
        }
    }

    static bool WaitFor(Coroutine c, Coroutine child, bool owns)
    {
        if (child.m_done) return false;
        (c.m_wait, c.m_child, c.m_ownsChild) = (Wait.Child, child, owns);
        child.m_waiters.Add(c);
        return true;
    }

    static bool Until(Coroutine c, Func<bool> ready)
    {
        (c.m_wait, c.m_ready) = (Wait.Until, ready);
        return !Ready(c);
    }

    static bool Ready(Coroutine c)
    {
        try { return c.m_ready(); }
        catch (Exception e) { Debug.LogException(e); Stop(c); return false; }
    }

    // A coroutine that ends by itself wakes those waiting for it; a stopped one does not (as in Unity).
    static void Finish(Coroutine c)
    {
        c.m_done = true;
        s_running.Remove(c);
        foreach (Coroutine w in c.m_waiters.ToArray())
            if (!w.m_done && w.m_wait == Wait.Child && w.m_child == c) Resume(w);
    }

    internal static void Stop(Coroutine c)
    {
        if (c == null || c.m_done) return;
        c.m_done = true;
        s_running.Remove(c);
        if (c.m_wait == Wait.Child && c.m_ownsChild) Stop(c.m_child);
    }

    internal static void Stop(MonoBehaviour mb, Func<Coroutine, bool> which)
    {
        foreach (Coroutine c in s_running.ToArray())
            if (ReferenceEquals(c.m_owner, mb) && which(c)) Stop(c);
    }

    internal static void AfterUpdate()
    {
        foreach (Coroutine c in s_running.ToArray())
        {
            if (c.m_done || Time.frameCount < c.m_frame) continue;
            bool go = c.m_wait == Wait.Frame || (c.m_wait == Wait.Seconds && Time.time >= c.m_until) || (c.m_wait == Wait.Until && Ready(c));
            if (go && !c.m_done) Resume(c);
        }
        foreach (Invocation inv in s_invokes.ToArray())
        {
            if (Time.time < inv.due || Time.frameCount <= inv.frame) continue;
            s_invokes.Remove(inv);
            if (!Object.IsNull(inv.mb) && !Engine.Call(inv.mb, inv.method, null, out _))
                Debug.LogError("Trying to Invoke method: " + inv.mb.GetType().Name + "." + inv.method + " couldn't be called.");
        }
    }

    internal static void AfterFixed()
    {
        s_fixedSteps++;
        foreach (Coroutine c in s_running.ToArray())
            if (!c.m_done && c.m_wait == Wait.Fixed && s_fixedSteps >= c.m_frame) Resume(c);
    }

    internal static void EndOfFrame()
    {
        s_inEndOfFrame = true;
        try
        {
            foreach (Coroutine c in s_running.ToArray())
                if (!c.m_done && c.m_wait == Wait.EndOfFrame && c.m_frame <= Time.frameCount) Resume(c);
        }
        finally { s_inEndOfFrame = false; }
    }

    internal static void Invoke(MonoBehaviour mb, string method, float delay) =>
        s_invokes.Add(new Invocation { mb = mb, method = method, due = Time.time + delay, frame = Time.frameCount });
    internal static void CancelInvoke(MonoBehaviour mb, string method) =>
        s_invokes.RemoveAll(i => ReferenceEquals(i.mb, mb) && (method == null || i.method == method));
    internal static bool IsInvoking(MonoBehaviour mb, string method) =>
        s_invokes.Exists(i => ReferenceEquals(i.mb, mb) && (method == null || i.method == method));

    internal static void Clear()
    {
        foreach (Coroutine c in s_running) c.m_done = true;
        s_running.Clear();
        s_invokes.Clear();
        (s_fixedSteps, s_inEndOfFrame) = (0, false);
    }
}
