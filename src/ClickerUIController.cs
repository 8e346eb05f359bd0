using UnityEngine;

/// <summary>
/// The game screen's controls.
/// </summary>
public class ClickerUIController : MonoBehaviour
{
}
