// Stand-in for the Unity engine (UnityEngine): colliders as data and raycasts that hit nothing, as there is no physics scene.
namespace UnityEngine;

public class Collider : Component { }

public class BoxCollider : Collider
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;
}

public class Collider2D : Behaviour { }

// A set of layers as bits; -1 is every layer.
public struct LayerMask
{
    public int value { get; set; }
    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int bits) => new LayerMask { value = bits };
}

public struct Ray
{
    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.Normalized(); }
    public Vector3 origin { get; set; }
    public Vector3 direction { get; set; }
}

public struct RaycastHit
{
    public float distance { get; internal set; }
}

public struct RaycastHit2D
{
    public Collider2D collider { get; internal set; }
    public float fraction { get; internal set; }
}

public static class Physics
{
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default; return false; }
}

public static class Physics2D
{
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => default;
}
