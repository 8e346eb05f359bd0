// Stand-in for the Unity engine (UnityEngine): renderers and materials as data, nothing is drawn.
namespace UnityEngine;

public class Material : Object
{
    public Texture mainTexture { get; set; }
}

// Each renderer has its own material, made the first time it is asked for.
public class Renderer : Component
{
    Material m_material;

    public Material material
    {
        get { return m_material ??= new Material(); }
        set { m_material = value; }
    }
}

public class MeshRenderer : Renderer { }
