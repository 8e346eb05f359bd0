using UnityEngine;

/// <summary>
/// Marks the props of a room's 3D scene.
/// </summary>
public class RoomProps : MonoBehaviour
{
}
