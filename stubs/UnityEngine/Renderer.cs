// Stand-in for the Unity engine (UnityEngine): renderers and their materials as data; nothing is drawn.
namespace UnityEngine;

public class Material : Object
{
    public Texture mainTexture { get; set; }
}

public class Renderer : Component
{
    Material m_material;

    // As in Unity, the renderer's own material, made on first use.
    public Material material { get => m_material ??= new Material(); set => m_material = value; }
}

public class MeshRenderer : Renderer { }
