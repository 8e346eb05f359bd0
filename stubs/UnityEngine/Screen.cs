// Stand-in for the Unity engine (UnityEngine): the screen, cameras, canvases and RectTransform layout, in screen pixels.
using System.Linq;

namespace UnityEngine;

// A phone held upright until the start or a test sets another size.
public static class Screen
{
    public static int width { get; set; } = 1080;
    public static int height { get; set; } = 1920;
    internal static void Reset() { width = 1080; height = 1920; }
}

// Sees the whole screen orthographically, a pixel to a world unit in x and y (as canvases are laid out): a pixel's
// ray starts at its x, y at the camera's depth plus the near plane, along the camera's forward.
public sealed class Camera : Behaviour
{
    public float nearClipPlane { get; set; } = 0.3f;
    public float farClipPlane { get; set; } = 1000f;
    public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
    public Ray ScreenPointToRay(Vector3 p)
    {
        Vector3 forward = transform.forward;
        return new Ray(new Vector3(p.x, p.y, transform.position.z) + forward * nearClipPlane, forward);
    }
}

public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

[RequireComponent(typeof(RectTransform))]
public sealed class Canvas : Behaviour
{
    public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
    public Camera worldCamera { get; set; }
    public float planeDistance { get; set; } = 100f;
    public int sortingLayerID { get; set; }
    public int sortingOrder { get; set; }

    // Depth of the canvas plane: 0 for an overlay, planeDistance in front of the camera for a camera canvas.
    internal float PlaneZ =>
        renderMode == RenderMode.ScreenSpaceCamera && worldCamera != null
            ? (worldCamera.transform.position + worldCamera.transform.forward * planeDistance).z : 0f;
}

// Anchors are fractions of the parent's rect, anchoredPosition places the pivot from them, the size is sizeDelta
// plus the anchors' spread. A root screen canvas (no RectTransform parent, not world space) covers the screen.
public sealed class RectTransform : Transform
{
    float m_z;
    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchoredPosition { get; set; }
    public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

    Canvas ScreenCanvas =>
        m_gameObject != null && m_parent is not RectTransform && GetComponent<Canvas>() is Canvas c && c.renderMode != RenderMode.WorldSpace ? c : null;
    Rect ParentRect => m_parent is RectTransform p ? p.rect : default;

    // In its own space, the pivot at the origin.
    public Rect rect
    {
        get
        {
            Rect p = ParentRect;
            Vector2 s = ScreenCanvas != null ? new Vector2(Screen.width, Screen.height)
                : new Vector2(sizeDelta.x + (anchorMax.x - anchorMin.x) * p.width, sizeDelta.y + (anchorMax.y - anchorMin.y) * p.height);
            return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
        }
    }

    // The pivot's place in the parent at anchoredPosition zero: the anchor rectangle's point at the pivot's fractions.
    Vector2 AnchorPoint
    {
        get
        {
            Rect p = ParentRect;
            return new Vector2(p.x + p.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
                               p.y + p.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
        }
    }

    public override Vector3 localPosition
    {
        get
        {
            Canvas c = ScreenCanvas;
            if (c == null) return new Vector3(AnchorPoint.x + anchoredPosition.x, AnchorPoint.y + anchoredPosition.y, m_z);
            var onScreen = new Vector3(pivot.x * Screen.width, pivot.y * Screen.height, c.PlaneZ);
            return m_parent == null ? onScreen : m_parent.InverseTransformPoint(onScreen);
        }
        set
        {
            if (ScreenCanvas != null) return;
            anchoredPosition = new Vector2(value.x - AnchorPoint.x, value.y - AnchorPoint.y);
            m_z = value.z;
        }
    }

    // Bottom left, top left, top right, bottom right.
    public void GetWorldCorners(Vector3[] corners)
    {
        Rect r = rect;
        for (int i = 0; i < 4; i++)
            corners[i] = TransformPoint(new Vector3(r.x + (i == 2 || i == 3 ? r.width : 0f), r.y + (i == 1 || i == 2 ? r.height : 0f), 0f));
    }
}

public static class RectTransformUtility
{
    // World x, y are screen pixels for every canvas (see Camera), so the camera changes nothing. Edges are inside.
    public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);

    public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
    {
        var c = new Vector3[4];
        rect.GetWorldCorners(c);
        return screenPoint.x >= c.Min(v => v.x) && screenPoint.x <= c.Max(v => v.x)
            && screenPoint.y >= c.Min(v => v.y) && screenPoint.y <= c.Max(v => v.y);
    }
}
