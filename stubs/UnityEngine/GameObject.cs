// Stand-in for the Unity engine (UnityEngine): the scene graph (GameObject, Component, Behaviour, MonoBehaviour, Transform).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

/// <summary>
/// Unlike Unity's GameObject, this one has no layer, no scene, and no FindWithTag or
/// FindGameObjectsWithTag.
/// </summary>
public sealed class GameObject : Object
{
    internal readonly List<Component> m_components = new();
    internal bool m_activeSelf = true;
    internal bool m_isAsset;      // a prefab: outside every scene, its scripts get no messages
    internal bool m_keepOnLoad;   // DontDestroyOnLoad
    Transform m_transform;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name)
    {
        this.name = name;
        m_transform = new Transform();
        Attach(m_transform);
        Engine.AddRoot(this);
    }

    public Transform transform => m_transform;
    public GameObject gameObject => this;
    /// <summary>
    /// Any string is accepted as a tag here, and CompareTag just compares text. In Unity, setting a
    /// tag the project does not define throws a UnityException, and comparing against one logs an
    /// error.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    public bool CompareTag(string tag) => this.tag == tag;

    public bool activeSelf => m_activeSelf;
    public bool activeInHierarchy =>
        m_activeSelf && !m_destroyed && (m_transform.m_parent != null ? m_transform.m_parent.gameObject.activeInHierarchy : !m_isAsset);

    public void SetActive(bool value)
    {
        if (m_activeSelf == value) return;
        m_activeSelf = value;
        Engine.Sync(this);
    }

    public static GameObject Find(string name) => Engine.Find(name, false);

    internal void Attach(Component c) { c.m_gameObject = this; m_components.Add(c); }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type)
    {
        if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(type);
        foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            if (r.requiredComponent != null && GetComponent(r.requiredComponent) == null) AddComponent(r.requiredComponent);
        var c = (Component)Activator.CreateInstance(type, true);
        Attach(c);
        Engine.Sync(this);
        return c;
    }

    // Adding a Transform subclass (a RectTransform) replaces the plain Transform, keeping its place in the tree.
    internal Transform ReplaceTransform(Type type)
    {
        if (type.IsInstanceOfType(m_transform)) return m_transform;
        Transform old = m_transform, t = (Transform)Activator.CreateInstance(type, true);
        t.localPosition = old.localPosition;
        t.localRotation = old.localRotation;
        t.localScale = old.localScale;
        t.m_parent = old.m_parent;
        if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = t;
        t.m_children.AddRange(old.m_children);
        foreach (Transform child in t.m_children) child.m_parent = t;
        t.m_gameObject = this;
        m_components[m_components.IndexOf(old)] = t;
        m_transform = t;
        old.m_destroyed = true;
        return t;
    }

    public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
    public Component GetComponent(Type type) => m_components.FirstOrDefault(type.IsInstanceOfType);
    public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();

    // Depth first, this object included; inactive objects only when asked for.
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var list = new List<T>();
        Collect(this, includeInactive, list);
        return list.ToArray();
    }
    static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
    {
        if (!includeInactive && !go.activeInHierarchy) return;
        list.AddRange(go.m_components.OfType<T>());
        foreach (Transform child in go.m_transform.m_children) Collect(child.gameObject, includeInactive, list);
    }

    public T GetComponentInParent<T>()
    {
        for (Transform t = m_transform; t != null; t = t.m_parent)
            if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T found) return found;
        return default;
    }

    public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

    // Calls the method (public or not) on every script of this object. Unlike Unity it also reaches an
    // inactive object, so the start can poke a closed popup. A method that returns IEnumerator starts as a
    // coroutine, as in Unity.
    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
    {
        bool received = false;
        foreach (MonoBehaviour mb in m_components.OfType<MonoBehaviour>().ToArray())
        {
            received |= Engine.Call(mb, methodName, value, out object result);
            if (result is IEnumerator routine) mb.StartCoroutine(routine);
        }
        if (!received && options == SendMessageOptions.RequireReceiver)
            Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")");
    }
}

public class Component : Object
{
    internal GameObject m_gameObject;
    internal bool m_dying;

    public GameObject gameObject => m_gameObject;
    public Transform transform => m_gameObject?.transform;
    public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
    public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);
    internal override string GetName() => m_gameObject != null ? m_gameObject.name : base.GetName();
    internal override void SetName(string value) { if (m_gameObject != null) m_gameObject.name = value; else base.SetName(value); }

    public T GetComponent<T>() => m_gameObject.GetComponent<T>();
    public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
    public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();

    public void SendMessage(string methodName, SendMessageOptions options) => m_gameObject.SendMessage(methodName, null, options);
    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
        m_gameObject.SendMessage(methodName, value, options);
}

public class Behaviour : Component
{
    internal bool m_enabled = true;
    public bool enabled
    {
        get => m_enabled;
        set
        {
            if (m_enabled == value) return;
            m_enabled = value;
            if (this is MonoBehaviour mb) Engine.Refresh(mb);
        }
    }
    public bool isActiveAndEnabled => m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    internal bool m_awoken, m_started, m_live;   // m_live: OnEnable called and no OnDisable since

    public Coroutine StartCoroutine(IEnumerator routine) => Scheduler.Start(this, routine, null);
    public Coroutine StartCoroutine(string methodName)
    {
        Engine.Call(this, methodName, null, out object routine);
        if (routine is IEnumerator e) return Scheduler.Start(this, e, methodName);
        Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
        return null;
    }
    public void StopCoroutine(Coroutine routine) => Scheduler.Stop(routine);
    public void StopCoroutine(IEnumerator routine) => Scheduler.Stop(this, c => c.m_routine == routine);
    public void StopCoroutine(string methodName) => Scheduler.Stop(this, c => c.m_method == methodName);
    public void StopAllCoroutines() => Scheduler.Stop(this, c => true);

    /// <summary>
    /// There is no InvokeRepeating here, unlike Unity's MonoBehaviour, so each Invoke call runs its
    /// method once.
    /// </summary>
    public void Invoke(string methodName, float time) => Scheduler.Invoke(this, methodName, time);
    public void CancelInvoke() => Scheduler.CancelInvoke(this, null);
    public void CancelInvoke(string methodName) => Scheduler.CancelInvoke(this, methodName);
    public bool IsInvoking() => Scheduler.IsInvoking(this, null);
    public bool IsInvoking(string methodName) => Scheduler.IsInvoking(this, methodName);
}

/// <summary>
/// This is far smaller than Unity's Transform: it has no Euler angles, no right or up vectors, and
/// no Translate, Rotate, LookAt, SetSiblingIndex or IsChildOf. Only the members below exist.
/// </summary>
public class Transform : Component, IEnumerable
{
    internal Transform m_parent;
    internal readonly List<Transform> m_children = new();

    public virtual Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent { get => m_parent; set => SetParent(value, true); }
    public void SetParent(Transform parent) => SetParent(parent, true);
    public void SetParent(Transform parent, bool worldPositionStays)
    {
        if (ReferenceEquals(parent, m_parent)) return;
        for (Transform t = parent; t != null; t = t.m_parent)
            if (ReferenceEquals(t, this)) { Debug.LogError("Cannot make " + name + " a child of itself or of its own child"); return; }
        Vector3 pos = position, scale = lossyScale;
        Quaternion rot = rotation;
        if (m_parent != null) m_parent.m_children.Remove(this); else Engine.RemoveRoot(gameObject);
        m_parent = parent;
        if (parent != null) parent.m_children.Add(this); else Engine.AddRoot(gameObject);
        if (worldPositionStays)
        {
            position = pos;
            rotation = rot;
            localScale = parent == null ? scale : Vector3.Divide(scale, parent.lossyScale);
        }
        Engine.Sync(gameObject);
    }

    // World values through the parents' positions, rotations and scales (lossyScale leaves rotation out).
    public Vector3 position
    {
        get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
        set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
        set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
    }
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 lossyScale => m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale);
    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
        return m_parent == null ? inParent : m_parent.TransformPoint(inParent);
    }
    /// <summary>
    /// This is internal here, while Unity's InverseTransformPoint is public, so scripts cannot call
    /// it on this stub.
    /// </summary>
    internal Vector3 InverseTransformPoint(Vector3 world)
    {
        Vector3 inParent = m_parent == null ? world : m_parent.InverseTransformPoint(world);
        return Vector3.Divide(Quaternion.Inverse(localRotation) * (inParent - localPosition), localScale);
    }

    public Transform root
    {
        get
        {
            Transform t = this;
            while (t.m_parent != null) t = t.m_parent;
            return t;
        }
    }
    public int childCount => m_children.Count;
    public Transform GetChild(int index)
    {
        if (index < 0 || index >= m_children.Count) throw new UnityException("Transform child out of bounds");
        return m_children[index];
    }
    public int GetSiblingIndex() => m_parent == null ? Engine.s_roots.IndexOf(gameObject) : m_parent.m_children.IndexOf(this);

    // A child's name, or a path of names ("Panel/Button") through inactive children too.
    public Transform Find(string n)
    {
        Transform t = this;
        foreach (string part in n.Split('/'))
        {
            t = t.m_children.FirstOrDefault(c => c.name == part);
            if (t == null) return null;
        }
        return t;
    }

    // Over a copy, so the loop body may reparent or destroy children.
    public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
}

// Nothing is drawn or simulated: a particle system is only a component the scene can hold.
public sealed class ParticleSystem : Component { }
