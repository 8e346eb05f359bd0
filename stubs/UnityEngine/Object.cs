// Stand-in for the Unity engine (UnityEngine): the root Object, Instantiate as a deep copy, plain assets and inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine;

public class Object
{
    string m_name = "";
    internal bool m_destroyed;

    public string name { get => GetName(); set => SetName(value); }
    internal virtual string GetName() => m_name;
    internal virtual void SetName(string value) => m_name = value ?? "";

    // As in Unity, a destroyed object compares equal to null and converts to false.
    internal static bool IsNull(Object o) => o is null || o.m_destroyed;
    public static implicit operator bool(Object o) => !IsNull(o);
    public static bool operator ==(Object a, Object b)
    {
        bool an = IsNull(a), bn = IsNull(b);
        return an || bn ? an && bn : ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => other is Object o ? this == o : other == null && m_destroyed;
    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
    public override string ToString() => name + " (" + GetType().FullName + ")";

    public static void Destroy(Object obj) => Destroy(obj, 0f);
    public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Engine.QueueDestroy(obj, t); }
    public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }

    // Applies to the whole root object, so a child's request keeps its root across single scene loads.
    public static void DontDestroyOnLoad(Object target)
    {
        GameObject go = target as GameObject ?? (target as Component)?.gameObject;
        if (!IsNull(go)) go.transform.root.gameObject.m_keepOnLoad = true;
    }

    public static Object Instantiate(Object original) => Cloner.Clone(original);
    public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original);

    public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
    public static Object FindObjectOfType(Type type) => Engine.FindObjects(type).FirstOrDefault();
    public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjects(typeof(T)).Cast<T>().ToArray();
}

public class UnityException : Exception
{
    public UnityException(string message) : base(message) { }
}

// Copies an object the way Instantiate does: a GameObject with its children and components, references to
// anything inside the copied hierarchy pointing at the copies, lists/arrays/dictionaries and [Serializable]
// classes copied deeply, other references shared. Events and [NonSerialized] fields are left fresh.
static class Cloner
{
    static readonly HashSet<Type> s_core = new HashSet<Type>
    {
        typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(GameObject), typeof(Transform)
    };

    public static Object Clone(Object original)
    {
        if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        GameObject source = original as GameObject ?? (original as Component)?.gameObject;
        if (source != null)
        {
            // No Awake/OnEnable until every field of the copy is set.
            Engine.Build(() =>
            {
                GameObject copy = CopyTree(source, null, map);
                copy.name = source.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            });
            return (Object)map[original];
        }
        var clone = (Object)Activator.CreateInstance(original.GetType(), true);
        map[original] = clone;
        CopyFields(original, clone, map);
        clone.name = original.name + "(Clone)";
        if (clone is ScriptableObject so) Engine.ScriptableCreated(so);
        return clone;
    }

    static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
    {
        var go = new GameObject(src.name) { tag = src.tag };
        go.m_activeSelf = src.m_activeSelf;
        Transform t = src.transform.GetType() == typeof(Transform) ? go.transform : go.ReplaceTransform(src.transform.GetType());
        t.localPosition = src.transform.localPosition;
        t.localRotation = src.transform.localRotation;
        t.localScale = src.transform.localScale;
        map[src] = go;
        map[src.transform] = t;
        if (parent != null) t.SetParent(parent, false);
        foreach (Component c in src.m_components)
        {
            if (c is Transform) continue;
            var copy = (Component)Activator.CreateInstance(c.GetType(), true);
            if (c is Behaviour b) ((Behaviour)copy).m_enabled = b.m_enabled;
            go.Attach(copy);
            map[c] = copy;
        }
        foreach (Transform child in src.transform.m_children) CopyTree(child.gameObject, t, map);
        return go;
    }

    static void CopyFields(object src, object dst, Dictionary<object, object> map)
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = src.GetType(); t != null && !s_core.Contains(t); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(all))
            {
                if (f.IsDefined(typeof(NonSerializedAttribute), false) || (typeof(Delegate).IsAssignableFrom(f.FieldType) && t.GetEvent(f.Name, all) != null)) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
            }
    }

    static object CopyValue(object v, Dictionary<object, object> map)
    {
        if (v == null) return null;
        if (map.TryGetValue(v, out object done)) return done;
        if (v is Object || v is string || v.GetType().IsValueType) return v;
        Type t = v.GetType();
        if (v is Delegate d)
        {
            // Handlers bound to objects inside the copy are rebound to their copies.
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
                result = Delegate.Combine(result, part.Target != null && map.TryGetValue(part.Target, out object target)
                    ? Delegate.CreateDelegate(t, target, part.Method) : part);
            return result;
        }
        if (v is Array a && a.Rank == 1)
        {
            var copy = (Array)a.Clone();
            map[v] = copy;
            for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
            return copy;
        }
        if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
        {
            object copy = Activator.CreateInstance(t);
            map[v] = copy;
            if (v is IDictionary dict)
                foreach (DictionaryEntry e in dict) ((IDictionary)copy)[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
            else
                foreach (object item in (IList)v) ((IList)copy).Add(CopyValue(item, map));
            return copy;
        }
        if (t.IsDefined(typeof(SerializableAttribute), false))
        {
            object copy = RuntimeHelpers.GetUninitializedObject(t);
            map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }
        return v;
    }
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    public static ScriptableObject CreateInstance(Type type)
    {
        var so = (ScriptableObject)Activator.CreateInstance(type, true);
        Engine.ScriptableCreated(so);
        return so;
    }
}

public class TextAsset : Object
{
    readonly byte[] m_bytes;
    public TextAsset() : this("") { }
    public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
    internal TextAsset(byte[] bytes) { m_bytes = bytes; }

    public string text => Decode(m_bytes);
    public byte[] bytes => m_bytes;
    public override string ToString() => text;

    // UTF-8, a leading byte-order mark dropped.
    internal static string Decode(byte[] b)
    {
        int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
        return Encoding.UTF8.GetString(b, skip, b.Length - skip);
    }
}

// Art is never drawn: textures and sprites carry only their names and sizes.
public class Texture : Object
{
    public virtual int width { get; set; }
    public virtual int height { get; set; }
}

public enum TextureFormat { RGB24 = 3 }

// Holds its pixels, row by row from the bottom left; nothing is uploaded to a graphics card, so Apply has no work.
public sealed class Texture2D : Texture
{
    Color32[] m_pixels;

    public Texture2D(int width, int height) { this.width = width; this.height = height; }
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

    Color32[] Pixels => m_pixels != null && m_pixels.Length == width * height ? m_pixels : m_pixels = new Color32[width * height];

    public Color32[] GetPixels32() => (Color32[])Pixels.Clone();

    public void SetPixels32(Color32[] colors)
    {
        if (colors.Length < width * height) throw new ArgumentException("Array size must be at least width*height");
        Array.Copy(colors, Pixels, width * height);
    }

    // Nothing is drawn, so the screen is blank: every pixel read is opaque black. The part of the source that fits
    // the texture from (destX, destY) is written.
    public void ReadPixels(Rect source, int destX, int destY)
    {
        Color32[] pixels = Pixels;
        for (int y = destY; y < Math.Min(height, destY + (int)source.height); y++)
            for (int x = destX; x < Math.Min(width, destX + (int)source.width); x++)
                pixels[x + width * y] = new Color32(0, 0, 0, 255);
    }

    public void Apply() { }
}

public sealed class Sprite : Object
{
    public Texture2D texture { get; set; }

    // A sprite showing the texture, named after it; the part and pivot given change nothing that is not drawn.
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture.name, texture = texture };
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

[AttributeUsage(AttributeTargets.Field)]
public sealed class HideInInspector : Attribute { }

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class HeaderAttribute : Attribute
{
    public readonly string header;
    public HeaderAttribute(string header) { this.header = header; }
}

// AddComponent adds the required component first when the object lacks it.
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class RequireComponent : Attribute
{
    public readonly Type requiredComponent;
    public RequireComponent(Type requiredComponent) { this.requiredComponent = requiredComponent; }
}
